/*
 * Holds the login form's user name and password for binding, raising PropertyChanged only when a
 * value actually changes. validateForm reports whether both fields contain text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace SelraNor.ViewModel
{
    class LoginViewModel : INotifyPropertyChanged
    {
        private string _userName;
        private string _password;


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local, so the null check and the call use the same
            // delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            // Uses default equality, so setting the same string again returns false and raises
            // nothing.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public string UserName {
            get { return _userName; }
            set
            {
                SetField(ref _userName, value, "UserName");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                SetField(ref _password, value, "Password");
            }
        }

        /// <summary>
        /// Null and empty both fail: on null, ?.Length gives null, and comparing it with 0 is
        /// false.
        /// </summary>
        public bool validateForm()
        {
            bool result = false;
            if ( UserName?.Length > 0 && Password?.Length >0)
            {
                result= true;
            }
            return result;  
        }
    }
}
