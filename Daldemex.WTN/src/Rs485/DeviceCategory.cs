/*
 * Converts between a list of device categories and a uint bit mask. Each enum value is one
 * distinct bit, so categories combine by OR and are recovered by AND. For example, a mask of 0x21
 * gives WTN and PB, and bits above bit 5 are ignored.
 */
using System;
using System.Collections.Generic;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class DeviceCategory
  {
    public enum DeviceCategories
    {
      DEVICETYPE_WTN = 1 << 0,
      DEVICETYPE_PR1AW = 1 << 1,
      DEVICETYPE_CKN = 1 << 2,
      DEVICETYPE_GAZ = 1 << 3,
      DEVICETYPE_TIMY3 = 1 << 4,
      DEVICETYPE_PB = 1 << 5,
    };

    /// <summary>
    /// ORs each category into the mask. Duplicates change nothing, and an empty list gives 0.
    /// </summary>
    public static uint GetBitMask(List<DeviceCategories> deviceCategories)
    {
      uint bitMask = 0;
      foreach (DeviceCategories deviceCategory in deviceCategories)
      {
        bitMask |= (uint)deviceCategory;
      }
      return bitMask;
    }

    /// <summary>
    /// Tests every defined category against the mask, in ascending enum value order as
    /// Enum.GetValues returns them.
    /// </summary>
    public static List<DeviceCategories> GetList(uint bitMask)
    {
      List<DeviceCategories> deviceCategories = new List<DeviceCategories>();
      foreach (DeviceCategories deviceCategory in Enum.GetValues(typeof(DeviceCategories)))
      {
        if ((bitMask & (uint)deviceCategory) != 0)
          deviceCategories.Add(deviceCategory);
      }
      return deviceCategories;
    }
  }

}
