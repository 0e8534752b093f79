using System;
using System.IO;

namespace Torronix.ApciPlus.Utilities
{
  public class FileSystem
  {
    ///<COMPLIANCE>N007 3.2</COMPLIANCE>
    public static string FolderForInifiles => "";

    public static Stream GetStreamFromFileNameRead(string filename)
    {
      
  //if the file exists on the file system, it will be used.
      //NOTE: Mock testers that use content providers other than Assets Manager must place a dummy inifile in Assets.
      //Otherwise, AssetsManager will throw an exception when the file doesn't exist.
      return File.Exists(filename)? File.OpenRead(filename) : 
      //Assuming, that only files will be required by APCI inifile extension that are inside of the assets.
      //Otherwise subfolder/filename should be expected inside filename
        Android.App.Application.Context.Assets.Open(Path.Combine("Files", filename));
    }

    public static Stream GetStreamFromFileNameWrite(string newFilePath)
    {
      throw new NotSupportedException("Not implemented at Android yet.");
    }

   ///<COMPLIANCE>PTS_3_10_5_4</COMPLIANCE>
    public static long GetFileSize(string filePath)
    {
      return new FileInfo(filePath).Length;
    }
  }
}
