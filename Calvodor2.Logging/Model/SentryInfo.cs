/*
 * Fluent container for the Sentry scope data that LogService.LogError applies: each With method
 * sets one member and returns the same instance, so calls can be chained.
 */
using System.Collections.Generic;

namespace Calvodor2.Logging.Model
{
    public class SentryInfo
    {
        public string Email { get; set; }
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

        public string TransactionName { get; set; }
        public string FileName { get; set; }
        public object Details { get; set; }

        public SentryInfo WithEmail(string email)
        {
            Email = email;
            return this;
        }

        public SentryInfo WithTag(string key, string value)
        {
            Tags[key] = value;
            return this;
        }

        public SentryInfo WithTags(params (string key, string value)[] pairs)
        {
            // Clearing first makes this overload replace all tags:
            // WithTag("a","1").WithTags(("b","2")) leaves only b.
            Tags.Clear();
            foreach (var tag in pairs)
            {
                Tags[tag.key] = tag.value;
            }
            return this;
        }

        public SentryInfo WithTags(Dictionary<string, string> pairs)
        {
            // Keeps the caller's dictionary itself, so later changes made through either reference
            // are shared; passing null leaves Tags null.
            Tags = pairs;
            return this;
        }
        public SentryInfo WithDetails(object detail)
        {
            Details = detail;
            return this;
        }

        public SentryInfo WithTransactionName(string transactionName)
        {
            TransactionName = transactionName;
            return this;
        }

        public SentryInfo WithFileName(string name)
        {
            FileName = name;
            return this;
        }
    }
}
