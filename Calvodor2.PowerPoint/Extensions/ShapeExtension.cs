/*
 * Extension methods that store an activity model as JSON in a PowerPoint shape's tags and read it
 * back, plus helpers that read a shape's bounds and set its position, fill, line and shadow. Every
 * COM access goes through ComSafeExecutor with a fallback lambda, a label for the call and a
 * shouldRetry check that the shape is non-null. Reading tries the activityModel tag first; if that
 * is empty, it converts the legacy FendelixButtonModel value to the current model and writes it
 * back. Stored JSON carries $type names, so GetActivity checks every such name with
 * HasOnlyActivityTypes, IndexOfAssemblyDelimiter and IsActivityType before it deserializes.
 */
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Drawing;
using System.Linq;

namespace Calvodor2.PowerPoint.Extensions
{
    using CalvoDor2.Core.DTO.Activities;
    using Microsoft.Office.Interop.PowerPoint;

    /// <summary>
    /// Contains extension methods for working with PowerPoint shapes.
    /// </summary>
    public static class ShapeExtension
    {
        /// <summary>
        /// Adds the specified activity as a serialized model to the PowerPoint shape.
        /// </summary>
        /// <param name="shape">The target PowerPoint shape.</param>
        /// <param name="activity">The input model to serialize.</param>
        public static void InsertActivity(this Shape shape, Activity activity)
        {
            // Outer attempt count, separate from the executor's own maxRetries argument, which
            // each inner call sets to 1.
            const int maxRetries = 5;
            // The loop repeats only while the tag write reports failure; after five failed
            // attempts the method returns without writing the tag and without raising an error.
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                // A new resolver and a new JSON string are built on each attempt, so each try
                // writes the same text.
                var resolver = new PropertyIgnoreSerializerContractResolver();
                // The resolver is given ActivityBase and two property names. The migration path in
                // GetActivity serializes without this resolver.
                resolver.IgnoreProperty(typeof(ActivityBase), "base64EncodedImage", "activitySlideUrl");

                // TypeNameHandling.All writes a $type entry for each object. GetActivity needs
                // these entries to rebuild derived types, and HasOnlyActivityTypes checks them.
                string jsonStringOption = JsonConvert.SerializeObject(activity, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All,
                    ContractResolver = resolver
                });

                bool success = ComSafeExecutor.Execute(
                    () =>
                    {
                        // Adding a tag under a name that already exists replaces its value, so
                        // calling this again overwrites the stored model.
                        shape?.Tags.Add("activityModel", jsonStringOption);
                        return true;
                    },
                    () => false,
                    "Tags.Add (InsertActivity)",
                    maxRetries: 1,
                    shouldRetry: () => shape != null);

                // The fallback lambda returns false, so any outcome other than the write lambda's
                // true leads to another pass of the loop.
                if (success)
                {
                    // Verify the tag was actually added
                    ComSafeExecutor.Execute(
                        () => shape.Tags["activityModel"],
                        () => null,
                        "Tags get (InsertActivity)",
                        maxRetries: 1,
                        shouldRetry: () => shape != null);
                    // Returns after the read-back without checking the value it returned.
                    return; // Success
                }
            }
        }

        /// <summary>
        /// Removes all CP1 metadata from tags of the given shape.
        /// </summary>
        /// <param name="shape">The shape for which to delete all CP1 tags.</param>
        public static void RemoveCp1MetaData(this Shape shape)
        {
            // The fallback is a no-op, so a failed delete leaves the shape unchanged and raises
            // nothing to the caller.
            ComSafeExecutor.Execute(
                () =>
                {
                    // Only the legacy tag is removed. A migrated activityModel tag written by
                    // GetActivity stays.
                    shape.Tags.Delete("FendelixButtonModel"); // CP1 tag
                },
                () => { }, // default no-op
                "Tags.Delete (RemoveCp1MetaData)",
                maxRetries: 1,
                shouldRetry: () => shape != null);
        }

        /// <summary>
        /// Gets a serialized activity from the shape's tags, if available.
        /// </summary>
        /// <param name="shape">A shape that stores activity as tags.</param>
        /// <returns>The serialized activity stored in the tags, if available.</returns>
        public static Activity GetActivity(this Shape shape)
        {
            // The whole read, including migration and the write-back of the tag, runs as one
            // executor call, and null is the fallback.
            return ComSafeExecutor.Execute(
                () =>
                {
                    // An empty value counts as absent and starts the legacy lookup.
                    string json = shape.Tags["activityModel"];

                    if (string.IsNullOrEmpty(json))
                    {
                        Logging.LogService.LogDebug("Trying to retrieve cp1 tag from button");
                        // The legacy value is deserialized as ActivityCp1 without
                        // TypeNameHandling, so the $type check below does not apply to it.
                        json = shape.Tags["FendelixButtonModel"];

                        // value may only be from cp1
                        ActivityCp1 activityCp1 = JsonConvert.DeserializeObject<ActivityCp1>(json);

                        // If the legacy JSON yields null, control falls through to the checks
                        // below with json still holding the legacy text.
                        if (activityCp1 != null)
                        {
                            Logging.LogService.LogDebug("Mapping cp1 to cp2 activity");
                            Activity currentActivity = activityCp1.MapCp1ActivityToCp2Activity();

                            //prepare to add value
                            string jsonStringOption = JsonConvert.SerializeObject(currentActivity, new JsonSerializerSettings()
                            {
                                TypeNameHandling = TypeNameHandling.All,
                            });
                            // Writes the converted model under the current tag, so the next read
                            // of this shape takes the direct path.
                            shape.Tags.Add("activityModel", jsonStringOption); // update tags

                            return currentActivity;
                        }
                    }
                    // Deserialization below uses TypeNameHandling.All, so every $type name is
                    // checked first. One name outside the allowed set makes the method return
                    // null.
                    if (!string.IsNullOrEmpty(json) && !HasOnlyActivityTypes(json))
                    {
                        Logging.LogService.LogDebug("Unable to get activity from shape");
                        return null;
                    }

                    Activity activity = JsonConvert.DeserializeObject<Activity>(json, new JsonSerializerSettings()
                                {
                                    TypeNameHandling = TypeNameHandling.All,
                                });

                    // A null result is logged but still returned, and the caller sees the same
                    // value as on a type rejection.
                    if (activity == null)
                    {
                        Logging.LogService.LogDebug("Unable to get activity from shape");
                    }

                    return activity;
                },
                () => null, // fallback
                "GetActivity (ShapeExtension)",
                        maxRetries: 1,
                        shouldRetry: () => shape != null);
        }

        /// <summary>
        /// Walks every property in the parsed tree and accepts the JSON only if each $type value
        /// names a type that IsActivityType allows.
        /// </summary>
        private static bool HasOnlyActivityTypes(string json)
        {
            var binder = new DefaultSerializationBinder();
            // JToken.Parse throws on malformed text. A valid JSON scalar is not a JContainer and
            // has no $type properties, so it passes.
            JContainer root = JToken.Parse(json) as JContainer;
            if (root == null)
            {
                return true;
            }

            foreach (JProperty property in root.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type")
                {
                    continue;
                }

                // A $type whose value is not a string (for example a number or an object) rejects
                // the whole document.
                if (property.Value.Type != JTokenType.String)
                {
                    return false;
                }

                string name = (string)property.Value;
                int split = IndexOfAssemblyDelimiter(name);
                // With no top-level comma the whole name is bound with a null assembly. Otherwise
                // the text before the comma is the type and the text after it is the assembly. For
                // example, "Ns.Item, Lib" binds type "Ns.Item" in assembly "Lib".
                Type type = split < 0
                    ? binder.BindToType(null, name.Trim())
                    : binder.BindToType(name.Substring(split + 1).Trim(), name.Substring(0, split).Trim());

                // A name the binder cannot resolve reaches IsActivityType as null and is rejected.
                if (!IsActivityType(type))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the first comma outside square brackets, so commas inside generic arguments are
        /// skipped. In "List`1[[Ns.Item, Lib]], Sys" the comma inside [[...]] is at depth 2 and is
        /// ignored, and the comma before "Sys" is returned.
        /// </summary>
        private static int IndexOfAssemblyDelimiter(string name)
        {
            int depth = 0;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == ',' && depth == 0) return i;
            }
            // -1 means the name has no assembly part.
            return -1;
        }

        /// <summary>
        /// Recursive allow-list. Arrays and generic types are accepted only if every element or
        /// argument type is accepted as well.
        /// </summary>
        private static bool IsActivityType(Type type)
        {
            if (type == null)
            {
                return false;
            }

            if (type.IsArray)
            {
                // For example, Activity[] is checked as Activity, and a jagged array recurses once
                // per rank.
                return IsActivityType(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                // Generic definitions are allowed only from the two model assemblies or from the
                // System.Collections.Generic and System.Collections.ObjectModel namespaces.
                // Nullable<int> has its definition in the System namespace, so it fails here.
                bool knownDefinition = definition.Assembly == typeof(Activity).Assembly
                    || definition.Assembly == typeof(ActivityBase).Assembly
                    || definition.Namespace == "System.Collections.Generic"
                    || definition.Namespace == "System.Collections.ObjectModel";
                // For example, List<Activity> passes: its definition is in
                // System.Collections.Generic and Activity is in the model assembly. A
                // Dictionary<string, Uri> fails because Uri matches no rule below.
                return knownDefinition && type.GetGenericArguments().All(IsActivityType);
            }

            // For non-generic types, anything from the model assemblies passes, along with
            // primitives, enums and the listed framework value types, string and object.
            return type.Assembly == typeof(Activity).Assembly
                || type.Assembly == typeof(ActivityBase).Assembly
                || type.IsPrimitive
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(object)
                || type == typeof(decimal)
                || type == typeof(DateTime)
                || type == typeof(Guid);
        }

        /// <summary>
        /// Transforms a shape into a RectangleF object with calculated dimensions.
        /// </summary>
        /// <param name="shape">
        /// The shape object to transform.
        /// </param>
        ///  /// <param name="owner">
        /// The owner window handle.
        /// </param>
        ///  /// <param name="width">
        /// The width of the shape.
        /// </param>
        ///  /// <param name="height">
        /// The height of the shape.
        /// </param>
        /// <returns>
        /// A RectangleF object representing the transformed shape.
        /// </returns>
        public static RectangleF TransformShape(this Shape shape, IntPtr owner, float width, float height)
        {
            // Each of the four reads falls back to 0 on its own, so one failed read does not stop
            // the others.
            float left = ComSafeExecutor.Execute(
                () => shape.Left,
                () => 0f,
                "Shape.Left (TransformShape)",
                maxRetries: 1,
                shouldRetry: () => shape != null);

            float top = ComSafeExecutor.Execute(
                () => shape.Top,
                () => 0f,
                "Shape.Top (TransformShape)",
                maxRetries: 1,
                shouldRetry: () => shape != null);

            float shapeWidth = ComSafeExecutor.Execute(
                () => shape.Width,
                () => 0f,
                "Shape.Width (TransformShape)",
                maxRetries: 1,
                shouldRetry: () => shape != null);

            float shapeHeight = ComSafeExecutor.Execute(
                () => shape.Height,
                () => 0f,
                "Shape.Height (TransformShape)",
                maxRetries: 1,
                shouldRetry: () => shape != null);

            // A zero size, whether real or from a failed read, yields RectangleF.Empty instead of
            // a degenerate rectangle. The left and top values play no part in this check.
            if (shapeWidth == 0 || shapeHeight == 0)
            {
                return RectangleF.Empty;
            }

            return new RectangleF(left, top, shapeWidth, shapeHeight);
        }

        /// <summary>
        /// Configures the specified shape with custom slide settings, including fill, line, and shadow properties.
        /// </summary>
        /// <param name="shape">The PowerPoint shape to configure.</param>
        /// <param name="shapeColor">The color to apply to the shape's fill.</param>
        /// <param name="shadowColor">The color to apply to the shape's shadow.</param>
        public static void SetupCustomSlideShape(this Shape shape, Color shapeColor, Color shadowColor)
        {
            // Fill.Solid runs before transparency and colour are set, so those settings apply to a
            // solid fill. Each setting has its own executor call with a no-op fallback.
            ComSafeExecutor.Execute(() => shape.Fill.Solid(), () => {}, "Fill.Solid (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Fill.Transparency = 0, () => {}, "Fill.Transparency (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            // ColorTranslator.ToOle packs the colour as 0x00BBGGRR, the layout the RGB property
            // expects. Pure red (255, 0, 0) becomes 0x0000FF, which is 255.
            ComSafeExecutor.Execute(() => shape.Fill.ForeColor.RGB = ColorTranslator.ToOle(shapeColor), () => {}, "Fill.ForeColor.RGB (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Line.Visible = MsoTriState.msoFalse, () => {}, "Line.Visible (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);

            // The shadow is made visible before its style, colour, size, blur and transparency are
            // set.
            ComSafeExecutor.Execute(() => shape.Shadow.Visible = MsoTriState.msoTrue, () => {}, "Shadow.Visible (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Shadow.Style = MsoShadowStyle.msoShadowStyleOuterShadow, () => {}, "Shadow.Style (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Shadow.ForeColor.RGB = ColorTranslator.ToOle(shadowColor), () => {}, "Shadow.ForeColor.RGB (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Shadow.Size = 100, () => {}, "Shadow.Size (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Shadow.Blur = 22, () => {}, "Shadow.Blur (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Shadow.Transparency = 0.85f, () => {}, "Shadow.Transparency (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);

            double offset = 6.626e-16;
            ComSafeExecutor.Execute(() => shape.Shadow.OffsetX = (float)offset, () => {}, "Shadow.OffsetX (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            // PowerPoint measures offsets in points, so the shadow falls 3 points below the shape.
            ComSafeExecutor.Execute(() => shape.Shadow.OffsetY = 3, () => {}, "Shadow.OffsetY (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Shadow.Obscured = MsoTriState.msoFalse, () => { }, "Shadow.Obscured (SetupCustomSlideShape)", maxRetries: 1, shouldRetry: () => shape != null);
        }

        /// <summary>
        /// Initializes the properties of a <see cref="Shape"/> object.
        /// </summary>
        /// <param name="shape">The shape to initialize.</param>
        /// <param name="name">The name of the shape.</param>
        /// <param name="left">The left coordinate of the shape.</param>
        /// <param name="top">The top coordinate of the shape.</param>
        /// <param name="rotation">The rotation of the shape.</param>
        /// <param name="adjustment">The adjustment value of the shape.</param>
        /// <param name="color">The color of the shape.</param>
        public static void Init(this Shape shape, string name, float left, float top, float? rotation, float adjustment, Color color)
        {
            // Name, position and fill follow the same pattern as SetupCustomSlideShape: one
            // executor call per property, each with a no-op fallback.
            ComSafeExecutor.Execute(() => shape.Name = name, () => {}, "Name set (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Left = left, () => {}, "Left set (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Top = top, () => {}, "Top set (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Fill.Solid(), () => {}, "Fill.Solid (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Fill.Transparency = 0, () => {}, "Fill.Transparency (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Fill.Visible = MsoTriState.msoTrue, () => {}, "Fill.Visible (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Fill.ForeColor.RGB = ColorTranslator.ToOle(color), () => {}, "Fill.ForeColor.RGB (Init)", maxRetries: 1, shouldRetry: () => shape != null);

            // A null rotation leaves the shape's current rotation as it is.
            if (rotation.HasValue)
            {
                ComSafeExecutor.Execute(() => shape.Rotation = rotation.Value, () => {}, "Rotation set (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            }

            // Adjustments is indexed from 1 in COM, so this sets the shape's first adjustment
            // value.
            ComSafeExecutor.Execute(() => shape.Adjustments[1] = adjustment, () => {}, "Adjustments[1] set (Init)", maxRetries: 1, shouldRetry: () => shape != null);
            ComSafeExecutor.Execute(() => shape.Line.Visible = MsoTriState.msoFalse, () => {}, "Line.Visible (Init)", maxRetries: 1, shouldRetry: () => shape != null);
        }
    }
}
