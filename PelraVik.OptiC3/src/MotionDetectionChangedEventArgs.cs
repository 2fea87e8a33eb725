using evdaro.Competition;
using System;

namespace PelraVik.OptiC3
{
    /// <summary>
    /// 움직임 변화 이벤트에 사용할 EventArgs
    /// </summary>
    public class MotionDetectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// <KOR>움직임 감지 상태</KOR>
        /// </summary>
        private bool isMotionDetected = false;

        /// <summary>
        /// <para><KOR>움직임 감지 상태</KOR></para>
        /// </summary>
        public bool IsMotionDetected
        {
            // Defaults to false, so args built without setting it report no motion.
            get { return isMotionDetected; }
            set { isMotionDetected = value; }
        }

        /// <summary>
        /// <KOR>감지 시간</KOR>
        /// </summary>
        private Time time = null;

        /// <summary>
        /// <para><KOR>감지 시간</KOR></para>
        /// </summary>
        public Time Time
        {
            // Starts null; handlers must check for null before reading the detection time.
            get { return time; }
            set { time = value; }
        }

    }

}
