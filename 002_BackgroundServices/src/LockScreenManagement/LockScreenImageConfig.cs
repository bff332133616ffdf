using BackgroundServices.UI;

namespace BackgroundServices.LockScreenManagement
{
   /// <summary>
   /// Same settings as ImageConfig, except the lock screen images are kept in their own subfolder.
   /// </summary>
   public class LockScreenImageConfig : ImageConfig
   {
       public override string ImageRootDir
       {
            get
            {
                return @"/Shared/ShellContent/LOCK_SCREEN";
            }
       }

        /// <summary>
        /// Gets LockScreen file name base
        /// </summary>
        public string LockScreenFileNameBase
        {
            get
            {
                return @"LOCKSCREEN";
            }
        }

        /// <summary>
        /// Gets LockScreen file extension
        /// </summary>
        public string LockScreenFileExtension
        {
            get
            {
                // Uppercase, while the base ImageExtension is lowercase ".jpg".
                return @".JPG";
            }
        }      

        /// <summary>
        /// Gets LockScreen image count
        /// </summary>
        public int LockScreenImageCount
        {
            get
            {
                // Number of rotating file slots, LOCKSCREEN0 to LOCKSCREEN4; GetLockImageFileName
                // wraps around modulo this value.
                return 5;
            }
        }
   }
}
