/*
 * Static helpers wrap System.IO and shell32 calls so that failures come back as return values
 * instead of exceptions: -1 for counts and sizes, false for checks and operations, and null for
 * streams and names. Deleting, moving and opening a stream retry up to five times with a pause
 * between attempts, which gives another process time to release the file. After a successful move,
 * MoveFile uses FileSize and DeleteFile to clean up. AccessRight probes a folder by creating a
 * uniquely named file and deleting it. RenameFileName finds a free target path by checking
 * File.Exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DRouter {
    static class FileHandler {
        // Retry related
        const int move_retryCount = 5;
        const int delete_retryCount = 5;
        const int openstream_retryCount = 5;

        /// <summary>
        /// Pauses are in milliseconds and go to Thread.Sleep, so five failed attempts wait about
        /// 2.5 seconds in total before giving up.
        /// </summary>
        const int move_pauseTime = 500;
        const int delete_pauseTime = 500;
        const int openstream_pauseTime = 500;

        // API constant related to shell32.dll
        const int FO_DELETE = 3;
        /// <summary>
        /// These flags are ORed into fFlags. FOF_ALLOWUNDO sends deleted items to the Recycle Bin
        /// instead of removing them, and FOF_NOCONFIRMATION suppresses the confirmation dialog.
        /// </summary>
        const int FOF_ALLOWUNDO = 0x40;
        const int FOF_NOCONFIRMATION = 0x10;

        // API structure related to shell32.dll
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT {
            /// <summary>
            /// The fields must keep the native order and types, because the struct is passed by
            /// reference to SHFileOperation and marshalled with Pack = 1 and CharSet.Auto.
            /// </summary>
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        // API declare area
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        /// <summary>
        /// Directory.GetFiles without a SearchOption lists only the top level, so files in
        /// subfolders are not counted. An empty folder gives 0, and -1 means the listing threw, for
        /// example for a missing folder or denied access.
        /// </summary>
        public static int FileCount(string path) {
            string[] filesInFolder = null;
                                    
            try {
                filesInFolder = Directory.GetFiles(path, "*.*");
            }
            catch {
            }

            if (filesInFolder == null)
                return -1;

            return filesInFolder.Length;
        }

        /// <summary>
        /// Any exception is turned into false, so callers cannot tell an error from a missing file.
        /// </summary>
        public static bool FileExists(string path) {
            try {
                if (File.Exists(path) == false)
                    return false;

                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Tests write access by actually creating a file in the folder. It returns false if the
        /// folder is missing or the create throws. The temporary file is then deleted permanently,
        /// and the result does not depend on whether that deletion succeeded.
        /// </summary>
        public static bool AccessRight(string path) {
            try {
                if (Directory.Exists(path) == false)
                    return false;
            }
            catch {
                return false;
            }

            FileStream fs = null;
            DateTime systemTime;
            string destinationFilePath;

            try {
                // Select file path to create
                do {
                    // The name is the year, month, day, hour, minute, second and millisecond
                    // joined without padding or separators. A fresh timestamp is taken until no
                    // file of that name exists.
                    systemTime = DateTime.Now;
                    destinationFilePath = path + Path.DirectorySeparatorChar + systemTime.Year.ToString() + systemTime.Month.ToString() + systemTime.Day.ToString() +
                                          systemTime.Hour.ToString() + systemTime.Minute.ToString() + systemTime.Second.ToString() + systemTime.Millisecond.ToString();
                } while (File.Exists(destinationFilePath) == true);

                // Create file
                fs = new FileStream(destinationFilePath, System.IO.FileMode.OpenOrCreate);
                // Closing the stream releases the handle so that DeleteFile can remove the file.
                fs.Close();

                // Remove it now
                DeleteFile(destinationFilePath, false);
            }
            catch {
                if (fs != null)
                    fs.Close();

                return false;
            }

            return true;
        }

        public static bool Open(string location) {
            // Open
            try {
                Process.Start(location);
            }
            catch {
                drMisc.displayErrorMessage(drMisc.msgFolderNotExist + "\n\n" + location);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes either through the shell to the Recycle Bin or permanently with File.Delete,
        /// with up to five attempts each. On the shell path, success means only that the call
        /// returned without an exception.
        /// </summary>
        public static bool DeleteFile(string path, bool toRecycleBin) {
            bool deleteResult = false;

            // Destination to recycle bin
            if (toRecycleBin == true) {
                SHFILEOPSTRUCT drStruct = new SHFILEOPSTRUCT();
                for (int count = 0; count < delete_retryCount; count++) {
                    try {
                        drStruct.wFunc  = FO_DELETE;
                        drStruct.pFrom  = path + '\0' + '\0';                   // Double null terminated path list
                        drStruct.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION;   // No confirmation dialog box, and go to recycle bin
                        SHFileOperation(ref drStruct);
                    }
                    catch {
                        Thread.Sleep(delete_pauseTime);
                        continue;                       
                    }

                    deleteResult = true;
                    break;
                }
            }
            // Destination to permanent delete
            else {
                // File.Delete does not throw when the file is absent but its folder exists, so
                // such a path counts as deleted on the first attempt.
                for (int count = 0; count < delete_retryCount; count++) {
                    try {
                        File.Delete(path);
                    }
                    catch {
                        Thread.Sleep(delete_pauseTime);
                        continue;
                    }

                    deleteResult = true;
                    break;
                }
            }

            return deleteResult;
        }

        /// <summary>
        /// File.Move throws when des already exists, so a retry can only succeed if that file goes
        /// away in the meantime.
        /// </summary>
        public static bool MoveFile(string src, string des) {
            bool moveResult = false;

            for (int count = 0; count < move_retryCount; count++) {
                try {
                    File.Move(src, des);
                }
                catch {
                    Thread.Sleep(move_pauseTime);
                    continue;
                }

                // Sometimes, the stream is remain open. Remove it for a clean.
                if (FileSize(src) == 0)
                    DeleteFile(src, false);
                // FileSize returns -1 for a path it cannot open, so the source check applies only
                // if a zero-byte file is still found there. An empty moved file is also deleted at
                // the destination, and the move still reports true.
                if (FileSize(des) == 0)
                    DeleteFile(des, false);
                
                moveResult = true;
                break;
            }

            return moveResult;
        }

        /// <summary>
        /// Builds a path in destinationFolder that does not exist yet, keeping the text after the
        /// last dot as the extension. For example, report.pdf becomes report(2).pdf, or
        /// report(3).pdf if that name is taken. Any option other than incremental replaces the base
        /// name with a timestamp.
        /// </summary>
        public static string RenameFileName(string destinationFolder, string downloadedFileName, string renameOption) {
            string newFilePath = null;

            // If can't find a '.', it might be a directory
            int extensionPos = downloadedFileName.LastIndexOf('.');
            if (extensionPos == -1)
                return null;

            string fileNameOnly = downloadedFileName.Substring(0, extensionPos);
            // For a.tar.gz the split is "a.tar" and "gz". A name ending in a dot gives an empty
            // extension.
            string fileExtOnly  = downloadedFileName.Substring(extensionPos + 1);

            // Create new file name
            if (renameOption.Equals(drMisc.RENAME_OPTION_INCREMENTAL) == true) {
                // Counting starts at 2, treating the existing file as the first one. There is no
                // upper bound, and the loop stops at the first free name.
                for (int count = 2; true; count++) {
                    newFilePath = destinationFolder + Path.DirectorySeparatorChar + fileNameOnly + "(" + count.ToString() + ")." + fileExtOnly;
                    if (File.Exists(newFilePath) == false)
                        break;
                }
            }
            else {
                DateTime systemTime;
                // Uses the same unpadded timestamp digits as AccessRight plus the original
                // extension, and repeats until the clock reaches an unused name.
                do {
                    systemTime = DateTime.Now;
                    newFilePath = destinationFolder + Path.DirectorySeparatorChar + systemTime.Year.ToString() + systemTime.Month.ToString() + systemTime.Day.ToString() +
                                          systemTime.Hour.ToString() + systemTime.Minute.ToString() + systemTime.Second.ToString() + systemTime.Millisecond.ToString() + "." + fileExtOnly;
                } while (File.Exists(newFilePath) == true);
            }

            return newFilePath;
        }

        /// <summary>
        /// Opens the file only to read its length. The file is opened with FileMode.Open and the
        /// default read/write access, so a missing, locked or read-only file yields -1.
        /// </summary>
        public static long FileSize(string path) {
            FileStream fileStream = null;

            try {
                fileStream = new FileStream(path, System.IO.FileMode.Open);
            }
            catch {
                return -1;
            }

            long fileLength = fileStream.Length;

            if (fileStream != null)
                fileStream.Close();

            return fileLength;
        }

        /// <summary>
        /// Returns an open stream after up to five attempts, or null if every attempt threw. The
        /// caller must close the returned stream.
        /// </summary>
        public static FileStream OpenStream(string path) {
            FileStream fileStream = null;

            for (int count = 0; count < openstream_retryCount; count++) {
                try {
                    fileStream = new FileStream(path, System.IO.FileMode.Open);
                }
                catch {
                    Thread.Sleep(openstream_pauseTime);
                    continue;
                }
                break;
            }

            return fileStream;
        }
    }
}
