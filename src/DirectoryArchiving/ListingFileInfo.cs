/*
 * Tracks one entry of a directory listing for archiving: a file, a hash of its contents, and the
 * newest archive link file seen for it. Each name passed to AddNewLinkFile that has a higher
 * version replaces the current link file, marks the entry archived, and decides whether the file
 * is modified by comparing the link's stored FileHash with the hash of the file on disk. When the
 * file no longer exists on disk, LastModifiedTime and Size read their values from the current link
 * file instead, so AddNewLinkFile must have run first. GetStatusString and VersionNumber report
 * the result for display.
 */
using System;
using System.IO;

namespace iMiniArchiver.DirectoryArchiving
{
    class ListingFileInfo
    {
        /// <summary>
        /// Hex string from Archiver.GetHashAsHexString; the constructor sets it only for an
        /// existing file, so otherwise it stays null until File is assigned.
        /// </summary>
        private String hash;
        private FileInfo _file;
        private bool _isArchived = false;
        private bool _successfulSaved;
        private bool _isModified = false;
        private String _saveLinkFileName;
        private String currentLinkFile = null;
        /// <summary>
        /// -1 means no link file has been seen yet, so a first link file with version 0 or higher
        /// becomes current.
        /// </summary>
        private int currentLinkVersion = -1;

        internal ListingFileInfo(FileInfo fi, bool isArchived)
        {
            _file = fi;
            if (fi != null && fi.Exists)
                hash = Archiver.GetHashAsHexString(fi.FullName);
            _isArchived = isArchived;
        }

        public FileInfo File
        {
            get {
                return _file; 
            }
            set
            {
                _file = value;
                if (value != null)
                    hash = Archiver.GetHashAsHexString(value.FullName);
            }
        }
        public String FileName
        {
            get 
            {
                if(_file!=null)
                    return _file.Name;
                else
                    return "N/A";
            }
        }

        public String LastModifiedTime
        {
            get
            {
                if (_file != null)
                {
                    if (_file.Exists)
                    {
                        return _file.LastWriteTime.ToString();
                    }
                    else
                    {
                        // The link file stores the time as a 14-digit yyyyMMddHHmmss string; it is
                        // parsed with the invariant culture and returned in the current culture's
                        // format.
                        String xml_time = EncryptionHelper.XMLGetPublicValue(currentLinkFile, "valdeVanLink/public/FileLastModifiedTime");
                        return DateTime.ParseExact(xml_time, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture).ToString();
                    }
                }
                else
                    return "N/A";
            }
        }

        public String Size 
        {
            get
            {
                if (_file != null) {
                    if (_file.Exists) {
                        return Misc.GetSizeString(_file.Length);
                    } else {
                        return Misc.GetSizeString(
                            EncryptionHelper.XMLGetPublicValue(currentLinkFile, "valdeVanLink/public/FileSize"));
                    }
                }
                else
                    return "N/A";            
            }
        }

        public bool IsArchived {
            get {
                return _isArchived;
            }
            set {
                _isArchived = value;
            }
        }

        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                _isModified = value;
            }
        }

        public bool SuccessfulSaved
        {
            get
            {
                return _successfulSaved;
            }
            set 
            {
                // Once true, the value stays true and later assignments of false are ignored, so
                // one successful save is never lost.
                if (!_successfulSaved)
                    _successfulSaved = value;
            }
        }

        public String SaveLinkFileName
        {
            get
            {
                return _saveLinkFileName;
            }
            set
            {
                _saveLinkFileName = value;
            }
        }


        internal void AddNewLinkFile(String filename)
        {
            int version = int.Parse(Misc.GetVersionForFile(filename));
            // Versions equal to or lower than the current one are ignored, so call order doesn't
            // matter; feeding versions 3, 5 and 4 leaves version 5 current.
            if (version > currentLinkVersion)
            {   // neuer !
                currentLinkFile = filename;
                currentLinkVersion = version;
                // now check if modified !
                _isArchived = true;
                String hashstr = EncryptionHelper.XMLGetPublicValue(filename, "/valdeVanLink/public/FileHash");
                // A missing or null file counts as unmodified, because there is nothing on disk to
                // compare against.
                if ((hash != null && hash.Equals(hashstr)) || _file == null || !_file.Exists)
                {
                    _isModified = false;
                }
                else
                {
                    _isModified = true;
                }
            }
        }

        internal String GetStatusString()
        {
            // For version 3 this returns "= 00003" when the file is unchanged and "00003" when it
            // was modified; an entry without any link file shows "00000".
            if(!_isArchived)
                return "00000";
            else if(!_isModified)
                return String.Format("= {0:D5}", currentLinkVersion);
            else
                return String.Format("{0:D5}", currentLinkVersion);

        }

        internal int VersionNumber
        {
            get
            {
                // Both the -1 "none seen" marker and a real version 0 report 0.
                if(currentLinkVersion>0)
                    return currentLinkVersion;
                else
                    return 0;
            }
        }
    }
}
