/*
 * Holds a contact's name, number and image path as strings that start empty rather than null. Each
 * setter skips the write when the new value already equals the stored one. All three constructors
 * assign through those setters, so the two-argument form leaves ImagePath empty.
 */
namespace Matrix.Shared.Utility.Phone
{
    public class CallContact
    {
        private string _imagePath = string.Empty;
        private string _name = string.Empty;
        private string _number = string.Empty;

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                // Ordinal equality, so assigning null replaces the empty default, because null and
                // empty are not equal.
                if (value == _imagePath)
                {
                    return;
                }

                _imagePath = value;
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                {
                    return;
                }

                _name = value;
            }
        }

        public string Number
        {
            get => _number;
            set
            {
                if (value == _number)
                {
                    return;
                }

                _number = value;
            }
        }

        public CallContact()
        {
        }

        public CallContact(string name, string number)
        {
            Name = name;
            Number = number;
        }

        public CallContact(string name, string number, string imagePath)
        {
            Name = name;
            Number = number;
            ImagePath = imagePath;
        }


    }
}
