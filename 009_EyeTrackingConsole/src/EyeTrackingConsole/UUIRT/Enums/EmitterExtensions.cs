namespace EyeTrackingConsole.UUIRT.Enums
{
    static class EmitterExtensions
    {
        /// <summary>
        /// Returns the zone corresponding to given emitter.
        /// </summary>
        /// <param name="emitter">The desired emitter.</param>
        /// <returns>The zone string.</returns>
        public static string GetZoneForEmitter(this Emitter emitter)
        {
            // Maps an emitter to its zone string.
            switch (emitter)
            {
                case Emitter.Internal:
                    return "Z3";
                case Emitter.External1:
                    return "Z1";
                case Emitter.External2:
                    return "Z2";
                // Any emitter not listed gets an empty string, never null.
                default:
                    return "";
            }
        }
    }
}
