/*
 * Two RS485 commands that keep their fields in the shared _data buffer, starting at DataIndex, and
 * read or write them there through properties. The second payload byte packs the edge flag (bit 7)
 * and the timing channel in its low bits. DelayedTimeCommand also keeps the valid and E-start
 * flags in bits 6 and 5 of that byte. Each bit setter masks only its own bits, so the constructors
 * can assign the fields in any order.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class DelayedTimeCommand : Rs485Command
  {
    /// <summary>
    /// Payload layout: terminal, one flag byte, then a four-byte delay in host byte order.
    /// </summary>
    protected override int PayloadSize { get { return 6; } }
    /// <summary>
    /// Byte offsets from DataIndex. Delay is 2, so the four delay bytes take offsets 2 to 5, which
    /// fills the 6-byte payload.
    /// </summary>
    private enum Index
    {
      Terminal = 0,
      IsFallingEdgeAndTimingChannel,
      Delay
    };

    public byte Terminal
    {
      get { return _data[DataIndex]; }
      protected set { _data[DataIndex] = value; }
    }

    public bool IsFallingEdge
    {
      // Bit 7 set means rising edge, so the getter inverts it.
      get { return ((_data[DataIndex + 1] & 0x80) == 0x80) ? false : true; }
      protected set
      {
        if (value)
        {
          // unchecked is required because ~0x80 is the int -129, and a constant conversion of it
          // to byte would not compile. Only bit 7 is cleared, so the flags and the channel are
          // kept.
          _data[DataIndex + 1] &= unchecked((byte)~0x80);
        }
        else
        {
          _data[DataIndex + 1] |= 0x80;
        }
      }
    }

    public bool IsValid
    {
      get { return ((_data[DataIndex + 1] & 0x40) == 0x40) ? true : false; }
      protected set
      {
        if (value)
        {
          _data[DataIndex + 1] |= 0x40;
        }
        else
        {
          _data[DataIndex + 1] &= unchecked((byte)~0x40);
        }
      }
    }

    public bool IsEstart
    {
      get { return ((_data[DataIndex + 1] & 0x20) == 0x20) ? true : false; }
      protected set
      {
        if (value)
        {
          _data[DataIndex + 1] |= 0x20;
        }
        else
        {
          _data[DataIndex + 1] &= unchecked((byte)~0x20);
        }
      }
    }

    public byte TimingChannel
    {
      // Low five bits hold the channel (0 to 31); higher bits are kept intact by the setter.
      get { return (byte)(_data[DataIndex + 1] & 0x1F); }
      set
      {
        // Example: byte 0xE5 and value 40 (0x28). Clearing gives 0xE0, and 40 & 0x1F is 0x08, so
        // the byte becomes 0xE8 and the channel reads back as 8.
        _data[DataIndex + 1] &= unchecked((byte)~0x1F);
        _data[DataIndex + 1] |= (byte)(value & 0x1F);
      }
    }

    public int Delay
    {
      // BitConverter uses machine byte order, little-endian on usual .NET hosts.
      get { return BitConverter.ToInt32(_data, DataIndex + (int)(Index.Delay)); }
      protected set
      {
        // On a little-endian host, a delay of 1000 (0x3E8) writes E8 03 00 00 at offsets 2 to 5.
        Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)(Index.Delay), 4);
      }
    }

    public DelayedTimeCommand(byte[] cmdData = null)
      : base(cmdData)
    {
      // Cmd is assigned after the base constructor runs, so it ends up DELAYED_TIME whatever the
      // base set.
      Cmd = (byte)(CommandId.DELAYED_TIME);
    }

    /// <summary>
    /// IsEstart has no parameter and is not set here.
    /// </summary>
    public DelayedTimeCommand(byte addr, byte terminal, bool isFallingEdge, bool isValid, byte timingChannel, int delay)
      : base(addr, CommandId.DELAYED_TIME, null)
    {
      Terminal = terminal;
      IsFallingEdge = isFallingEdge;
      IsValid = isValid;
      TimingChannel = timingChannel;
      Delay = delay;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Terminal: 0x{0:x2}, IsFallingEdge: {1}, IsValid: {2}, IsEstart: {3} TimingChannel: 0x{4:x2}, Delay: {5}", Terminal, IsFallingEdge, IsValid, IsEstart, TimingChannel, Delay);
    }
  }

  [Serializable]
  public class ChannelDelayTimeCommand : Rs485Command
  {
    /// <summary>
    /// Same layout as DelayedTimeCommand, but the channel uses six bits and there are no valid or
    /// E-start flags.
    /// </summary>
    protected override int PayloadSize { get { return 6; } }

    private enum Index
    {
      Terminal = 0,
      IsFallingEdgeAndTimingChannel,
      Delay
    }


    public byte Terminal
    {
      get
      {
        return _data[DataIndex];
      }
      set
      {
        _data[DataIndex] = value;
      }
    }

    public bool IsFallingEdge
    {
      get
      {
        return (_data[DataIndex + 1] & 0x80) == 0x80 ? false : true;
      }
      set
      {
        if (value) // True == falling edge
        {
          // 0x7F clears only bit 7, so bit 6 and the six channel bits are kept.
          _data[DataIndex + 1] &= 0x7F;
        }
        else // false == rising edge
        {
          _data[DataIndex + 1] |= 0x80;
        }
      }
    }

    public byte TimingChannel
    {
      get
      {
        // Six-bit channel: values 0 to 63; the setter masks larger values.
        return (byte)(_data[DataIndex + 1] & 0x3F);
      }
      set
      {
        // 0xC0 keeps bits 7 and 6. Example: byte 0x85 and channel 70 (0x46) give 0x80 | 0x06 =
        // 0x86, so the channel reads 6.
        _data[DataIndex + 1] &= 0xC0;
        _data[DataIndex + 1] |= (byte)(value & 0x3F);
      }
    }

    public int Delay
    {
      get { return BitConverter.ToInt32(_data, DataIndex + ((int)Index.Delay)); }
      set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + ((int)Index.Delay), 4); }
    }


    public ChannelDelayTimeCommand(byte[] cmdData = null)
      : base(cmdData)
    {
      Cmd = (byte)CommandId.CHANNEL_DELAY_TIME;
    }

    public ChannelDelayTimeCommand(byte addr, byte terminal, EdgeType edge, byte channel, int delay)
      : base(addr, CommandId.CHANNEL_DELAY_TIME, null)
    {
      Terminal = terminal;
      // Any EdgeType other than FallingEdge sets bit 7, which is rising edge.
      IsFallingEdge = edge == EdgeType.FallingEdge;
      TimingChannel = channel;
      Delay = delay;
    }

    public override string ToString()
    {
      return base.ToString() + String.Format(", Terminal: 0x{0:x2}, IsFallingEdge: {1}, TimingChannel: 0x{2:x2}, Delay: {3}", Terminal, IsFallingEdge, TimingChannel, Delay);
    }
  }
}
