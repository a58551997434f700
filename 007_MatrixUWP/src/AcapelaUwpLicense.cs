namespace Matrix.UWP
{
    /// <summary>
    /// Acapela license code handling class
    /// </summary>
    public class AcapelaUwpLicense
    {
        /// <summary>
        /// Id of the license string below
        /// </summary>
        internal uint id = 0u;

        /// <summary>
        /// Password of the license string below
        /// </summary>
        internal uint password = 0u;

        /// <summary>
        /// Use only that character string
        /// <para>It has been configured for:</para>
        /// <para>Id: ###id</para>
        /// <para>Password: ###pwd</para>
        /// </summary>
        internal string licenseString = "YOUR_ACAPELA_LICENSE_STRING";
    }
}
