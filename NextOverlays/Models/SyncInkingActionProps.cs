/*
 * Counts inking actions (ink, added shapes, added text boxes, dragged objects) that are serialized
 * to JSON and compared by value. Counters change only through the increment methods and Reset, and
 * DeepCopy gives a snapshot that later increments leave untouched.
 */
using Newtonsoft.Json;

namespace NextOverlays.Models
{
    public class SyncInkingActionProps
    {
        [JsonProperty("ink")]
        public uint Ink
        {
            // The private setter keeps outside code to the increment and Reset methods, while
            // Json.NET can still fill attributed private setters when deserializing.
            get; private set;
        }

        [JsonProperty("addShape")]
        public uint AddShape
        {
            get; private set;
        }

        [JsonProperty("addTextbox")]
        public uint AddTextbox
        {
            get; private set;
        }

        [JsonProperty("dragObject")]
        public uint DragObject
        {
            get; private set;
        }

        public void IncrementInk()
        {
            // In the default unchecked context a counter at uint.MaxValue wraps to 0 on the next
            // call.
            Ink = Ink + 1;
        }

        public void IncrementAddShape()
        {
            AddShape = AddShape + 1;
        }

        public void IncrementAddTextbox()
        {
            AddTextbox = AddTextbox + 1;
        }

        public void IncrementDragObject()
        {
            DragObject = DragObject + 1;
        }

        public void Reset()
        {
            Ink = 0;
            AddShape = 0;
            AddTextbox = 0;
            DragObject = 0;
        }

        public SyncInkingActionProps DeepCopy()
        {
            // All four counters are value types, so the clone shares no state with this instance.
            SyncInkingActionProps copy = this.MemberwiseClone() as SyncInkingActionProps;
            copy.Ink = this.Ink;
            copy.AddShape = this.AddShape;
            copy.AddTextbox = this.AddTextbox;
            copy.DragObject = this.DragObject;
            return copy;
        }

        /// <summary>
        /// Value equality over the four counters; null or an object of another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as SyncInkingActionProps;

            if (ReferenceEquals(item, null))
            {
                return false;
            }

            return this.Ink == item.Ink && this.AddShape == item.AddShape && this.AddTextbox == item.AddTextbox && this.DragObject == item.DragObject;
        }

        public override int GetHashCode()
        {
            // The anonymous type hashes the same four counters Equals compares, so equal instances
            // always give equal hash codes.
            return (new { this.Ink, this.AddShape, this.AddTextbox, this.DragObject }).GetHashCode();
        }

        public static bool operator ==(SyncInkingActionProps obj1, SyncInkingActionProps obj2)
        {
            // Covers both operands null, which compares equal; exactly one null is unequal.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return false;
            }
            return obj1.Ink == obj2.Ink && obj1.AddShape == obj2.AddShape && obj1.AddTextbox == obj2.AddTextbox && obj1.DragObject == obj2.DragObject;
        }

        public static bool operator !=(SyncInkingActionProps obj1, SyncInkingActionProps obj2)
        {
            return !(obj1 == obj2);
        }
    }
}
