/*
 * Modes tagged on errors; Editing and Slideshow share values with Edit and SlideShow.
 */
namespace Calvodor2.Logging.Model
{
    public enum PptMode
    {
        Edit, SlideShow, Configuration, Logging, Others,
        Editing = Edit, Slideshow = SlideShow, Background, Live, WRITE, None, Unknown
    }
}
