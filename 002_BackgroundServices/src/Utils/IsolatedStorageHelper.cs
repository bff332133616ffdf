using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;

namespace BackgroundServices.Utils
{
    public static class IsolatedStorageHelper
    {
        /// <summary>
        /// Define a generic method called WriteObjectToFile. The method takes three parameters:
        /// 1. The name of the file where the object is to be stored (string filename).
        /// 2. The object to be stored in the file (generically typed - T objecttoSave).
        /// 3. A Boolean value indicating whether to encrypt the file as T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <param name="objectToSave"></param>
        /// <param name="mutexName"></param>
        /// <param name="encrypt"></param>
        /// <param name="entropyBytes"></param>
        public static void WriteObjectToFile<T>(
            string fileName, T objectToSave, string mutexName = null, bool encrypt = false, byte[] entropyBytes = null)
            where T : class
        {
            Mutex mutex = null;
            if (mutexName != null)
            {
                mutex = new Mutex(false, mutexName);
                mutex.WaitOne();
            }

            try
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // CreateFile truncates any existing file before anything is written.
                    using (IsolatedStorageFileStream fileStream = iso.CreateFile(fileName))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                        if (encrypt)
                        {
                            MemoryStream memoryStream = new MemoryStream();
                            serializer.WriteObject(memoryStream, objectToSave);
                            // Only the bytes written are encrypted. Reading the data back needs
                            // the same entropy bytes.
                            byte[] encrypted = ProtectedData.Protect(memoryStream.ToArray(), entropyBytes);
                            fileStream.Write(encrypted, 0, encrypted.Length);
                        }
                        else
                        {
                            serializer.WriteObject(fileStream, objectToSave);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BackgroundLogger.OnException(e);
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }
        }

        /// <summary>
        /// Define a generic method called ReadObjectFromFile. This method takes three parameters:
        /// 1. The name of the file from which to read the object (string filename).
        /// 2. A type parameter (generically typed - <T>).
        /// 3. A bool value indicating whether the file was encrypted when it was written to IsoStorage
        ///    (providing True means it will be decrypted when it is read).
        /// If the read operation fails, the method returns null.
        /// The method reads a file from IsoStorage and D serializes it into an object of
        /// the stated (generic) type T. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileName"></param>
        /// <param name="mutexName"></param>
        /// <param name="decrypt"></param>
        /// <param name="entropyBytes"></param>
        public static T ReadObjectFromFile<T>(string fileName, string mutexName = null, bool decrypt = false, byte[] entropyBytes = null)
            where T : class
        {
            Mutex mutex = null;
            if (mutexName != null)
            {
                mutex = new Mutex(false, mutexName);
                mutex.WaitOne();
            }

            T objectOut = default(T);
            try
            {
                using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = iso.OpenFile(fileName, FileMode.Open))
                    {
                        if (fileStream.Length == 0)
                        {
                            // This return still runs the finally block, so the mutex is released.
                            return default(T);
                        }

                        DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                        if (decrypt)
                        {
                            MemoryStream temp = new MemoryStream();
                            fileStream.CopyTo(temp);
                            // The stream is rewound before its bytes are read.
                            temp.Seek(0, SeekOrigin.Begin);
                            byte[] decrypted = ProtectedData.Unprotect(temp.ToArray(), entropyBytes);
                            MemoryStream memoryStream = new MemoryStream(decrypted);
                            memoryStream.Seek(0, SeekOrigin.Begin);
                            objectOut = serializer.ReadObject(memoryStream) as T;
                        }
                        else
                        {
                            objectOut = serializer.ReadObject(fileStream) as T;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                BackgroundLogger.OnException(e);
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }

            // Return the requested object to the caller.
            return objectOut;
        }

        /// <summary>
        /// Define a utility method which returns a Boolean indicating whether a specific file exists in IsoStorage
        /// On the basis of this, you can decide whether to read a file via the method ReadObjectFromFile
        /// or know to expect a null reference on reading it back.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsFileExist(string fileName)
        {
            bool fileExist;
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                fileExist = iso.FileExists(fileName);
            }

            return fileExist;
        }
    }
}
