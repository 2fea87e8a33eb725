/*
 * An evaluation marker records a timestamped timing event with its source and optional
 * competition, heat, lane, speed, touch, transponder, runtime, channel and bib texts. InfoString
 * picks one of several formats by which fields are filled, each joining the non-empty parts with
 * slashes.
 */
using System;
using System.Text;

using evdaro.Assorted;
using evdaro.Competition;

namespace IDCam
{

    [Serializable]
    public class EvaluationMarker : Marker
    {
        public string Description { get; set; }

        public EvaluationSources Source { get; set; }

        public enum EvaluationSources
        {
            Manual,
            Impulse,
            Opti
        }

        public string Competition { get; set; }

        public string Heat { get; set; }

        public string Lane { get; set; }

        public string Speed { get; set; }

        public string Touch { get; set; }

        public string Transponder { get; set; }

        public string Runtime { get; set; }

        public string Channel { get; set; }

        public string Bib { get; set; }

        /// <summary>
        /// Timestamp starts as a fresh Time so Summary and TimestampString have an object to
        /// format.
        /// </summary>
        public EvaluationMarker()
        {
            Timestamp = new evdaro.Competition.Time();
        }



        public override string ToString()
        {
            return Library.Localization.Strings.EvaluationMarkerString.Format(Summary);
        }

        public string Summary
        {
            get
            {
                // Formats the timestamp to centiseconds together with the source name and the bib.
                return Library.Localization.Strings.EvaluationMarkerSummary.Format(Timestamp.ToString(Precision.Centiseconds), Source.ToString(), Bib);
            }
        }


        public string InfoString
        {
            get
            {
                // Chooses a format by precedence: a non-empty Touch wins, then Speed, then any of
                // Competition, Heat or Lane; otherwise it falls back to bib and runtime. With
                // Touch "1" and Speed "45" set, TouchInfoString is used and Speed is ignored.
                if (!string.IsNullOrEmpty(Touch))
                {
                    return TouchInfoString;
                }

                if (!string.IsNullOrEmpty(Speed))
                {
                    return SpeedInfoString;
                }

                if (
                    !string.IsNullOrEmpty(Competition) ||
                   !string.IsNullOrEmpty(Heat) ||
                   !string.IsNullOrEmpty(Lane)
                )
                {
                    return HeatInfoString;
                }

                // A null Bib starts the result as an empty string, so the slash below is only
                // added between two parts.
                string result = Bib != null ? Bib : "";

                if (!string.IsNullOrEmpty(Runtime))
                {
                    if (result.Length > 0)
                    {
                        result += "/";
                    }
                    result += Runtime;
                }

                // The channel is shown only when non-empty and different from the configured
                // evaluation marker channel; Bib "12", Runtime "1:02.3" and Channel "C1" against a
                // configured "C0" give "12/1:02.3 (C1)".
                if (Settings.Current.Timing.EvaluationMarkerChannel != Channel &&
                    !string.IsNullOrEmpty(Channel))
                {
                    result += " (" + Channel + ")";
                }

                return result;
            }
        }

        /// <summary>
        /// Joins Competition, Heat, Lane, Bib and Runtime with slashes, skipping empty ones; the
        /// length checks prevent a leading slash, so Heat "2", Lane "4" and nothing else gives
        /// "2/4". The channel is not included.
        /// </summary>
        public string HeatInfoString
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Appending a null Competition adds nothing, so it needs no check.
                sb.Append(Competition);

                if (!string.IsNullOrEmpty(Heat))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Heat);
                }
                if (!string.IsNullOrEmpty(Lane))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Lane);
                }
                if (!string.IsNullOrEmpty(Bib))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Bib);
                }

                if (!string.IsNullOrEmpty(Runtime))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Runtime);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Same order as HeatInfoString with Touch inserted after Lane: Competition "A", Lane "3",
        /// Touch "28.41" and Bib "7" give "A/3/28.41/7".
        /// </summary>
        public string TouchInfoString
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(Competition);

                if (!string.IsNullOrEmpty(Heat))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Heat);
                }

                if (!string.IsNullOrEmpty(Lane))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Lane);
                }

                if (!string.IsNullOrEmpty(Touch))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Touch);
                }

                if (!string.IsNullOrEmpty(Bib))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Bib);
                }

                if (!string.IsNullOrEmpty(Runtime))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Runtime);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Only Speed, Bib and Runtime are used; Speed "45.2" and Runtime "9.87" with no bib give
        /// "45.2/9.87".
        /// </summary>
        public string SpeedInfoString
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(Speed);


                if (!string.IsNullOrEmpty(Bib))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Bib);
                }

                if (!string.IsNullOrEmpty(Runtime))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("/");
                    }
                    sb.Append(Runtime);
                }

                return sb.ToString();
            }
        }
    }

}
