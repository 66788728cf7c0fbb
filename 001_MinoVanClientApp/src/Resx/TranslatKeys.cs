/*
 * Holds string constants whose values equal their own identifiers, so each key's text is exactly
 * its name and misspellings fail at compile time.
 */
namespace MinoVan.Client.App.Resx {
    public class TranslatKeys {

        public const string CREATED_DATE = "CREATED_DATE";

        public const string TASK_NUMBER = "TASK_NUMBER";
        public const string TITLE = "TITLE";
        public const string DUEDATE = "DUEDATE";

        public const string STATUS = "STATUS";
        public const string PRIORITY = "PRIORITY";

        public const string DECIDED_DATE = "DECIDED_DATE";
        public const string DECISION_NUMBER = "DECISION_NUMBER";

        public const string ALLMEETINGTYPES = "ALLMEETINGTYPES";

        public const string ALL = "ALL";

        /// <summary>
        /// Status-value keys share the STATUS_ prefix, which keeps them distinct from the bare
        /// STATUS key above.
        /// </summary>
        public const string STATUS_NOTSTARTED = "STATUS_NOTSTARTED";
        public const string STATUS_INPROGRESS = "STATUS_INPROGRESS";
        public const string STATUS_DEFERRED = "STATUS_DEFERRED";
        public const string STATUS_WAITING = "STATUS_WAITING";

        /// <summary>
        /// Priority-value keys follow the same pattern with the PRIORITY_ prefix.
        /// </summary>
        public const string PRIORITY_HIGH = "PRIORITY_HIGH";
        public const string PRIORITY_NORMAL = "PRIORITY_NORMAL";
        public const string PRIORITY_LOW = "PRIORITY_LOW";
    }
}
