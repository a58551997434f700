/*
 * Bindable contact record with name, last name, email, phone, image path and an Id. Setters skip
 * equal values so PropertyChanged fires only on real changes. Update copies every field from
 * another contact, optionally without the Id, and the copy constructors are built on it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Contact model used both for display binding and as an IContact.
    /// </summary>
    public class UserContact : IContact, INotifyPropertyChanged
    {
        /// <summary>
        /// The Id starts null, while every other text field starts as an empty string so bindings
        /// and ContactNameFirstChar never see null on a new contact.
        /// </summary>
        private string _id;
        private string _contactName = string.Empty;
        private string _contactEmailAddress = string.Empty;
        private string _contactPhoneNumber = string.Empty;
        private string _contactImagePath = string.Empty;
        private string _contactLastName = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                // Same-value assignment returns early, so Update on an unchanged contact raises no
                // events.
                if (value == _id) { return; }

                _id = value;
                OnPropertyChanged();
            }
        }
        public string ContactName
        {
            get
            {
                return _contactName;
            }

            set
            {
                if (value == _contactName) { return; }

                _contactName = value;
                OnPropertyChanged();
            }
        }
        public string ContactEmailAddress
        { 
            get
            {
                return _contactEmailAddress;
            }

            set
            {
                if (value == _contactEmailAddress) { return; }

                _contactEmailAddress = value;
                OnPropertyChanged();
            }
        }
       
        public string ContactPhoneNumber
        {
            get
            {
                return _contactPhoneNumber;
            }

            set
            {
                if (value == _contactPhoneNumber) { return; }

                _contactPhoneNumber = value;
                OnPropertyChanged();
            }
        }
        public string ContactImagePath
        {
            get
            {
                return _contactImagePath;
            }

            set
            {
                if (value == _contactImagePath) { return; }

                _contactImagePath = value;
                OnPropertyChanged();
            }
        }
        public string ContactLastName
        {
            get
            {
                return _contactLastName;
            }

            set
            {
                if (value == _contactLastName) { return; }

                _contactLastName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initial for lists grouped by letter, recomputed from ContactName on each read; e.g.
        /// "anna" gives "A", and a null or empty name gives an empty string.
        /// </summary>
        public string ContactNameFirstChar
        {
            get
            {
                if (string.IsNullOrEmpty(ContactName))
                {
                    return string.Empty;
                }

                // ToUpper uses the current culture, so the initial can differ between device
                // languages for some letters.
                return ContactName[0].ToString().ToUpper();
            }
        }

        /// <summary>
        /// Leaves every field at its default: Id null, the rest empty.
        /// </summary>
        public UserContact()
        {
        }

        /// <summary>
        /// Copies all fields, Id included; with a single argument C# picks this overload over the
        /// one whose second parameter is optional.
        /// </summary>
        public UserContact(UserContact userContact)
        {
            Update(userContact, true);
        }
        
        /// <summary>
        /// Pass canCopyId false to duplicate a contact's details while keeping this new object's Id
        /// null.
        /// </summary>
        public UserContact(UserContact userContact, bool canCopyId = true)
        {
            Update(userContact, canCopyId);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Copies fields one setter at a time, so only fields that actually differ raise
        /// PropertyChanged. Returns false when the source is null, leaving this contact untouched,
        /// or when a setter throws, in which case the fields set before the throw keep their new
        /// values.
        /// </summary>
        public bool Update(UserContact userContact, bool canUpdateId = true)
        {
            bool result = false;

            try
            {
                if (userContact != null)
                {
                    // With canUpdateId false the current Id stays, e.g. when merging edited
                    // details into an existing record.
                    if (canUpdateId)
                    {
                        Id = userContact.Id;
                    }
                    ContactName = userContact.ContactName;
                    ContactEmailAddress = userContact.ContactEmailAddress;
                    ContactPhoneNumber = userContact.ContactPhoneNumber;
                    ContactImagePath = userContact.ContactImagePath;
                    ContactLastName = userContact.ContactLastName;

                    result = true;
                }
            }
            catch (Exception ex)
            {
                var exceptionMessage = "Exception catched on UserContact.Update(...): " + ex.Message;
            }

            return result;
        }
    }
}
