/*
 * Holds one input channel's edge type and its rising and falling delay times, and renders them as
 * the strings Timing sends to the device. Bindings are notified only when the type changes, and
 * only through the two visibility flags.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using evdaro.Competition;

namespace PelraVik.OptiC3
{
  public class ChannelSettings : INotifyPropertyChanged
  {
    #region Private Fields

    private int _channel;
    private ChannelTypes _type;
    private Time _delaytimeRising = Time.FromSeconds(0.5f);
    private Time _delaytimeFalling = Time.FromSeconds(0.5f);

    #endregion

    public int Channel
    {
      get { return _channel; }
      set { _channel = value; }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ChannelTypes Type
    {
      get { return _type; }
      // Only the visibility flags are announced, since both are derived from the type; the other
      // setters raise no change notice.
      set
      {
       _type = value;
        OnPropertyChanged("IsDelaytimeRisingVisible");
        OnPropertyChanged("IsDelaytimeFallingVisible");
      }
    }

    public Time DelaytimeRising
    {
      get { return _delaytimeRising; }
      set { _delaytimeRising = value; }
    }

    public Time DelaytimeFalling
    {
      get { return _delaytimeFalling; }
      set { _delaytimeFalling = value; }
    }

    public string ChannelString
    {
      get
      {
        // The three zero placeholders pad the channel to at least three digits, so channel 5
        // becomes 005.
        return string.Format(
          "{0:0,00}"
          , Channel);
      }
    }

    public string DelaytimeRisingString
    {
      get
      {
        // Seconds are padded to two digits, then a dot, then Fractions divided by 100 with integer
        // division and also padded, so any remainder below 100 is dropped.
        return DelaytimeRising.Seconds.ToString("00") + "." + (DelaytimeRising.Fractions/100).ToString("00");
      }
    }

    public string DelaytimeFallingString
    {
      get
      {
        return DelaytimeFalling.Seconds.ToString("00") + "." + (DelaytimeFalling.Fractions/100).ToString("00");
      }
    }

    public string TypeString
    {
      get
      {
        // Timing puts this letter into the channel mode command; any type other than these three
        // throws, and the exception propagates out of SetChannelInfo.
        switch (Type)
        {
          case ChannelTypes.Falling:
            return "f";
          case ChannelTypes.Rising:
            return "r";
          case ChannelTypes.Both:
            return "b";

          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    public bool IsDelaytimeRisingVisible
    {
      get
      {
        return Type == ChannelTypes.Both || Type == ChannelTypes.Rising;
      }
    }

    public bool IsDelaytimeFallingVisible
    {
      get
      {
        return Type == ChannelTypes.Both || Type == ChannelTypes.Falling;
      }
    }

    public void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Copying the handler first means a subscriber that leaves between the null check and the
      // call cannot cause a null reference.
      PropertyChangedEventHandler propertyChanged = PropertyChanged;
      if (propertyChanged != null)
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
