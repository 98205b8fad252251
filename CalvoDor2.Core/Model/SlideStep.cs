namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// One build step of a slide: its exported image and, once uploaded, its URL.
    /// </summary>
    public class SlideStep
    {
        public string Base64EncodedImage { get; set; }

        public string ActivitySlideUrl { get; set; }
    }
}
