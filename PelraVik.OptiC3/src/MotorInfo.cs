using System;

namespace PelraVik.OptiC3
{
    /// <summary>
    /// <para><KOR>모터 관련 정보 Class</KOR></para>
    /// </summary>
    public class MotorInfo
    {
        /// <summary>
        /// <para><KOR>현재 값</KOR></para>
        /// </summary>
        private int currentValue;
        /// <summary>
        /// <KOR>현재 값</KOR>
        /// </summary>
        public int CurrentValue
        {
            // Plain field wrapper with no bound check; nothing here keeps it within MaximumValue.
            get { return currentValue;  }
            set { currentValue = value; }
        }

        /// <summary>
        /// <para><KOR>클릭 시작 시간</KOR></para>
        /// </summary>
        private DateTime startedClicking;
        /// <summary>
        /// <KOR>클릭 시작 시간</KOR>
        /// </summary>
        public DateTime StartedClicking
        {
            // Defaults to DateTime.MinValue until assigned, so elapsed-time maths against it gives
            // a huge span before the first click.
            get { return startedClicking; }
            set { startedClicking = value; }
        }

        /// <summary>
        /// <para><KOR>최근 클릭 시간</KOR></para>
        /// </summary>
        private DateTime latestClicking;
        /// <summary>
        /// <KOR>최근 클릭 시간</KOR>
        /// </summary>
        public DateTime LatestClicking
        {
            // Same default as StartedClicking; callers must set both before comparing them.
            get { return latestClicking; }
            set { latestClicking = value; }
        }

        /// <summary>
        /// <para><KOR>최근 증가 시간</KOR></para>
        /// </summary>
        private DateTime lastIncrease;
        /// <summary>
        /// <KOR>최근 증가 시간</KOR>
        /// </summary>
        public DateTime LastIncrease
        {
            // Also starts at DateTime.MinValue, so any check of time since the last increase
            // passes on first use.
            get { return lastIncrease; }
            set { lastIncrease = value; }
        }

        /// <summary>
        /// <para><KOR>최대 값</KOR></para>
        /// </summary>
        private int maximumValue;
        /// <summary>
        /// <KOR>최대 값</KOR>
        /// </summary>
        public int MaximumValue
        {
            get { return maximumValue; }
            set { maximumValue = value; }
        }

        /// <summary>
        /// <para><KOR>증가 값</KOR></para>
        /// </summary>
        private int increaseValue;
        /// <summary>
        /// <KOR>증가 값</KOR>
        /// </summary>
        public int IncreaseValue
        {
            // Stored as given; zero means a step never changes the value and a negative step
            // reverses it.
            get { return increaseValue; }
            set { increaseValue = value; }
        }

        /// <summary>
        /// <para><KOR>방향</KOR></para>
        /// </summary>
        private int direction;
        /// <summary>
        /// <KOR>방향</KOR>
        /// </summary>
        public int Direction
        {
            // Any int is accepted; no meaning is attached to particular values in this class.
            get { return direction; }
            set { direction = value; }
        }
    }
}
