/*
 * Immutable record of one application event: a code, a free-form detail, an optional origin object
 * and an optional parent event, so events can form a chain back to their cause, with a time stamp.
 */
using System;

namespace PokayokeToolsSettings
{
    public class ApplicationEvent
    {
        public EventCode Code { get; }
        public object Detail { get; }
        public DateTime OccurrenceTime { get; }
        public object Origin { get; }
        public ApplicationEvent Parent { get; }

        public ApplicationEvent(EventCode code, object detail, object origin = null, ApplicationEvent parent = null)
        {
            Code = code;
            Detail = detail;
            OccurrenceTime = DateTime.Now;
            Origin = origin;
            Parent = parent;
        }

        public ApplicationEvent(EventCode code, object detail, DateTime dateTime, object origin = null, ApplicationEvent parent = null) : this(code, detail, origin, parent)
        {
            // Runs after the chained constructor and replaces its DateTime.Now stamp with the
            // given time.
            OccurrenceTime = dateTime;
        }
    }
}
