/*
 * Holds the enc_mk string in one property whose setter stores the value and then raises
 * PropertyChanged named enc_mk.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SecureDrive.Model.ResetPassPhrase
{
    public class ResetPassPhraseParams : IResetPassPhraseParams
    {
        private string _enc_mk;
        
        public string enc_mk
        {
            get
            {
                return _enc_mk;
            }
            set
            {
                _enc_mk = value;
                OnPropertyChanged("enc_mk");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes this object as sender; the null test avoids a call when no handler is attached.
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
