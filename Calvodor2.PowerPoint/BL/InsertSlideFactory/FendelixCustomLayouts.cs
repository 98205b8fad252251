/*
 * Names the custom slide layouts that the slide inserters look up by value.
 */
namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public enum FendelixCustomLayouts
    {
        WhiteHeader,
        PurpleHeader,
        FullWhiteBackground
    }
}
