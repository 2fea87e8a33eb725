/*
 * Wraps the set-team command, a one-byte payload holding a Team value at offset 0. It is either
 * parsed from existing bytes with the SET_TEAM id forced or built from an address and a team.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class SetTeamCommand : Rs485Command
    {
        private enum Index
        {
            Team = 0,
        }

        protected override int PayloadSize
        {
            get { return 1; }
        }

        /// <summary>
        /// Team
        /// </summary>
        public Team Team
        {
            get
            {
                // The raw byte is cast unchecked, so unnamed bytes come back as numeric Team
                // values.
                return (Team)_data[DataIndex + (int)Index.Team];
            }
            set
            {
                _data[DataIndex + (int)Index.Team] = (byte)value;
            }
        }

        /// <summary>
        /// Construct from byte array
        /// </summary>
        /// <param name="cmdData"></param>
        public SetTeamCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.SET_TEAM;
        }

        /// <summary>
        /// Construct from parameters
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="team"></param>
        public SetTeamCommand(byte addr, Team team)
            : base(addr, CommandId.SET_TEAM)
        {
            this.Team = team;
        }

        public override string ToString()
        {
            // Appended after the base class text, so the formatted Team name or number follows its
            // output.
            return base.ToString() + string.Format(", Team: {0}", Team);
        }
    }
}
