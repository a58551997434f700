/*
 * Plain settable data for an emitter: its EmittersEnum type, name and image.
 */
namespace Matrix.Shared.Utility
{
    using Enums;

    
    public class EmitterDevice
    {
        public EmittersEnum EmitterType { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
    }
}
