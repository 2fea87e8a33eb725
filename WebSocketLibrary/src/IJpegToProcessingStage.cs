using System.Linq;

namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // intfe from jpeg decoder to websockhand other to imageprocbase
  //------------------------------------------------------------------------

  public interface IJpegToProcessingStage
  {
    /// <summary>
    /// nBytesReceived gives the valid length, which may be less than byJpegImage.Length when a
    /// buffer is reused.
    /// </summary>
    void IAsyJpegImageBlock(byte[] byJpegImage, 
                            int           nBytesReceived );
  }
}
