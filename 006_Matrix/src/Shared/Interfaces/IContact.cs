/*
 * Contact details contract: first and last name, email, phone, and image path.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IContact
    {
        string ContactName { set; get; }

        string ContactLastName { set; get; }

        string ContactEmailAddress { set; get; }

        string ContactPhoneNumber { set; get; }

        string ContactImagePath { set; get; }
    }
}
