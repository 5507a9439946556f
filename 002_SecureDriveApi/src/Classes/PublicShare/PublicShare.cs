/*
 * Models for public sharing: a listed share file with a timestamp-to-text helper, and inputs to
 * create, update and mail a share, each implementing its interface. UpdatePublicShareInput keeps
 * its values in backing fields and raises PropertyChanged on every assignment, even when the value
 * is unchanged.
 */
namespace SecureDrive.Api.Classes.PublicShare
{
    using Interfaces.PublicShare;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class PublicShareFile
    {
        public string id { get; set; }
        public string pathname { get; set; }
        public long expires_on { get; set; }
        public long created_on { get; set; }
        public int download_count { get; set; }
        public string file_status { get; set; }
        public bool expired { get; set; }
        /// <summary>
        /// Treats timestamp as milliseconds since 1970. It divides by 1000 and rounds to whole
        /// seconds with Math.Round, which sends halves to even. It adds those seconds to the epoch,
        /// which ToLocalTime reads as UTC, converts to local time and formats day and short month.
        /// For example, 86400000 gives 86400 seconds, 2 Jan 1970 UTC, shown as "02 Jan" in an
        /// English culture on UTC. Long fields such as expires_on convert implicitly to double.
        /// </summary>
        public string GetDateFromTimeStamp(double timestamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(System.Math.Round(timestamp / 1000));
            var day = dtDateTime.ToLocalTime();
            return day.ToString("dd MMM");
        }
    }

    public class PublicShareInput : IPublicShareInput
    {
        public string pathname { get; set; }
        public byte[] shared_enc_dek { get; set; }
        public long duration { get; set; }
    }

    public class ShareMailInput : IShareMailInput
    {
        public List<string> recipients { get; set; }
        public string message { get; set; }
    }

    public class UpdatePublicShareInput : IUpdatePublicShareInput
    {
        private byte[] _shared_enc_dek;
        private long _duration;
        public byte[] shared_enc_dek
        {
            get { return _shared_enc_dek; }
            set
            {
                _shared_enc_dek = value;
                OnPropertyChanged("shared_enc_dek");
            }
        }
        public long duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("duration");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached; otherwise it passes this object and the
        /// property name.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
