// Stand-in for the vision platform's VMControls.RenderInterface.TransparencyData: an overlay layer
// slot of an image control, its transparency and depth, and the layer using it.
namespace VMControls.RenderInterface
{
    public class TransparencyData
    {
        public bool IsUsed { get; set; }

        /// <summary>The name of the layer using the slot.</summary>
        public string key { get; set; }

        public int ZIndex { get; set; }

        /// <summary>The layer's alpha, 0 (clear) to 255 (opaque).</summary>
        public byte ImageTransparency { get; set; }
    }
}
