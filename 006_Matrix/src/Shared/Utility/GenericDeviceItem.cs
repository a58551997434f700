/*
 * A bindable device entry whose setters raise PropertyChanged only when the value actually
 * changes, using the caller's member name as the property name. HasCode is computed from Code
 * rather than read from its backing field. It is true only when Code is non-empty and differs from
 * the translated text for No code available.
 */
namespace Matrix.Shared.Utility
{
    using Enums;
    using Helpers;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;

    public class GenericDeviceItem : INotifyPropertyChanged
    {
        private HomeDevicesEnum _deviceType;
        private string _name;
        private string _image;
        private string _code;
        private bool _hasCode;
        private bool _isAvailable;

        public event PropertyChangedEventHandler PropertyChanged;

        public HomeDevicesEnum DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (value == _deviceType)
                    return;

                _deviceType = value;
                NotifyPropertyChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name)
                    return;

                _name = value;
                NotifyPropertyChanged();
            }
        }

        public string Image
        {
            get { return _image; }
            set
            {
                if (value == _image)
                    return;

                _image = value;
                NotifyPropertyChanged();
            }
        }

        public string Code
        {
            get { return _code; }
            set
            {
                if (_code == value)
                    return;

                _code = value;
                // This raises the HasCode notification only the first time, because nothing in
                // this class sets _hasCode back to false. Later Code changes raise only the Code
                // notification.
                HasCode = true;
                NotifyPropertyChanged();
            }
        }

        public bool HasCode
        {
            // The getter ignores _hasCode and recomputes from Code on each read, so it costs one
            // translation lookup every time.
            get => hasCodeCheck(Code);
            set
            {
                if (_hasCode == value)
                    return;

                _hasCode = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                if (_isAvailable == value)
                    return;

                _isAvailable = value;
                NotifyPropertyChanged();
            }
        }

        private bool hasCodeCheck(string code)
        {
            // Needs Application.Current with a TranslateConverter resource; if the as-cast yields
            // null, the Convert call throws. The text is translated on each call, so a code equal
            // to the placeholder in the current language counts as absent.
            string noCode = (Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert("No code available", null, null, null).ToString();
            bool ret = code != noCode;
            // Both conditions must hold. A code of 1234 gives true, while null, the empty string
            // or the translated placeholder gives false.
            return (!string.IsNullOrEmpty(code) & ret);
        }

        private void NotifyPropertyChanged(
            [CallerMemberName] string propertyName = "")
        {
            // Setters call this without arguments, so CallerMemberName supplies the property name
            // and the empty default is not used from them.
            PropertyChanged?.Invoke(
                this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
