/*
 * Holds one checksum range's name plus its CRC, checksum and verify-code values for binding. The
 * string properties raise change notifications, while the numeric fields are plain and this class
 * does not keep them in step with their text forms.
 */
using System;
using Caliburn.Micro;
using HOPE5000.Core;

namespace HOPE5000.Model
{
    public class ChecksumRangeCRCModel:PropertyChangedBase
    {
        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        private string _StrCRC = "";
        public string StrCRC
        {
            get { return _StrCRC; }
            set
            {
                _StrCRC = value;
                NotifyOfPropertyChange(() => StrCRC);
            }
        }

        /// <summary>
        /// Plain field: setting it neither updates StrCRC nor notifies the view; the same holds for
        /// Checksum and VerifyCode.
        /// </summary>
        public uint CRC;

        /// <summary>
        /// Defaults to emNoneCalRange_8Bit and, like the other public fields, raises no change
        /// notification.
        /// </summary>
        public MCU_INFO_8BIT.emCalRange_8Bit CalRange8bit = MCU_INFO_8BIT.emCalRange_8Bit.emNoneCalRange_8Bit;

        private string _StrChecksum = "";
        public string StrChecksum
        {
            get { return _StrChecksum; }
            set
            {
                _StrChecksum = value;
                NotifyOfPropertyChange(() => StrChecksum);
            }
        }

        private string _StrVerifyCode = "";
        public string StrVerifyCode
        {
            get { return _StrVerifyCode; }
            set
            {
                _StrVerifyCode = value;
                NotifyOfPropertyChange(() => StrVerifyCode);
            }
        }

        public uint Checksum;
        public uint VerifyCode;

        /// <summary>
        /// Starts at -1 until a caller assigns an index.
        /// </summary>
        public int Index = -1;

        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;

                NotifyOfPropertyChange(() => IsSelected);
            }
        }
    }
}
