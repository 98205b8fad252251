/*
 * Adds a click-triggered animation effect for a shape to a slide's animation sequence, animating
 * the whole shape rather than by text level.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.Extensions
{
    public static class SequenceExtension
    {
        public static Effect AddSequence(this Sequence sequence, Shape shape, MsoAnimEffect animEffect)
        {
            // An index of -1 appends the effect to the end of the sequence.
            return sequence.AddEffect(shape, animEffect, MsoAnimateByLevel.msoAnimateLevelNone, Microsoft.Office.Interop.PowerPoint.MsoAnimTriggerType.msoAnimTriggerOnPageClick, -1);
        }
    }
}
