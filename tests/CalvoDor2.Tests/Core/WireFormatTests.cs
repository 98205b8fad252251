/*
 * Pins the JSON shapes exchanged with the web view and used for activity tags. A message is an
 * outer object whose data field is itself a JSON string. Message types map to PayloadStatus by
 * name, and unknown names read as None. Activity models survive a round trip that carries their
 * concrete type.
 */
using System.Collections.Generic;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using Xunit;

namespace CalvoDor2.Tests.Core
{
    public class WireFormatTests
    {
        [Fact]
        public void WebMessageIsReadAsTypeThenData()
        {
            var data = JsonConvert.SerializeObject(new { activityType = "WRITTENSHORTANSWER", title = "Q1", snapshotCropper = new[] { 1.5, 2 } });
            // data is already a serialized string, so it is nested as a string and has to be
            // deserialized a second time.
            var message = JsonConvert.SerializeObject(new { type = "InsertAsSlide", data });

            var payload = JsonConvert.DeserializeObject<RootPayload>(message);
            var info = JsonConvert.DeserializeObject<InsertActivityAsSlideInfo>(payload.Data);

            Assert.Equal(PayloadStatus.InsertAsSlide, payload.Type);
            Assert.Equal(ActivityType.WRITTENSHORTANSWER, info.ActivityType);
            Assert.Equal("Q1", info.Title);
            // The integer 2 in snapshotCropper reads as the double 2.
            Assert.Equal(new List<double> { 1.5, 2 }, info.SnapshotCropper);
        }

        [Fact]
        public void PostedPayloadCarriesTheTypeByName()
        {
            // Setting RestoreWebview writes the wire name RestoreWebView, and that name reads back
            // as equal to RestoreWebView.
            var json = new RootPayload { Type = PayloadStatus.RestoreWebview, Data = "x" }.ToString();

            Assert.Equal("{\"type\":\"RestoreWebView\",\"data\":\"x\"}", json);
            Assert.Equal(PayloadStatus.RestoreWebView, JsonConvert.DeserializeObject<RootPayload>(json).Type);
        }

        [Fact]
        public void UnknownMessageTypeReadsAsNone()
        {
            var payload = JsonConvert.DeserializeObject<RootPayload>("{\"type\":\"SomethingNew\",\"data\":\"1\"}");

            Assert.Equal(PayloadStatus.None, payload.Type);
            Assert.Equal("1", payload.Data);
        }

        [Fact]
        public void ActivityButtonModelRoundTripsThroughItsTag()
        {
            // The AI-generated multiple-choice type builds a MultipleChoiceActivity, which reads
            // back as MULTIPLE_CHOICE with the default choices A to D.
            var activity = Activity.GetActivity(ActivityType.GenerateQuestionAIMCQ);
            var mc = (MultipleChoiceActivity)activity.ActivityBase;
            mc.McCorrectAnswers.Add("B");
            mc.Base64EncodedImage = "aW1hZ2U=";
            activity.IsQuizMode = true;

            var resolver = new PropertyIgnoreSerializerContractResolver();
            // Properties are ignored by their JSON names: the image is dropped from the written
            // tag, while the correct answer and the quiz flag stay.
            resolver.IgnoreProperty(typeof(ActivityBase), "base64EncodedImage", "activitySlideUrl");
            // TypeNameHandling.All writes the concrete type, and that is how ActivityBase reads
            // back as MultipleChoiceActivity; reading needs no resolver.
            var json = JsonConvert.SerializeObject(activity, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, ContractResolver = resolver });
            var read = JsonConvert.DeserializeObject<Activity>(json, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });

            Assert.DoesNotContain("base64EncodedImage", json);
            Assert.Equal(ActivityType.MULTIPLE_CHOICE, read.ActivityType);
            Assert.True(read.IsQuizMode);
            var readMc = Assert.IsType<MultipleChoiceActivity>(read.ActivityBase);
            Assert.Equal(new List<string> { "A", "B", "C", "D" }, readMc.McChoices);
            Assert.Equal(new List<string> { "B" }, readMc.McCorrectAnswers);
        }

        [Fact]
        public void QuickPollChoicesFromJsonReplaceTheDefaults()
        {
            // Two choices in the JSON give exactly two, so the defaults set on construction are
            // replaced rather than appended to.
            var poll = JsonConvert.DeserializeObject<QuickPollActivity>("{\"qpChoices\":[\"Red\",\"Blue\"]}");

            Assert.Equal(new List<string> { "Red", "Blue" }, poll.Choices);
        }
    }
}
