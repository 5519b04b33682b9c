namespace TaskManager.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class PushNotifications {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PushNotifications() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TaskManager.Resources.PushNotifications", typeof(PushNotifications).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string CommentAdded_Actions_Seen {
            get {
                return ResourceManager.GetString("CommentAdded.Actions.Seen", resourceCulture);
            }
        }

        public static string CommentAdded_Audio_Body {
            get {
                return ResourceManager.GetString("CommentAdded.Audio.Body", resourceCulture);
            }
        }

        public static string CommentAdded_HasAttachments {
            get {
                return ResourceManager.GetString("CommentAdded.HasAttachments", resourceCulture);
            }
        }

        public static string CommentAdded_Text_Body {
            get {
                return ResourceManager.GetString("CommentAdded.Text.Body", resourceCulture);
            }
        }

        public static string CommentReaction_Actions_Seen {
            get {
                return ResourceManager.GetString("CommentReaction.Actions.Seen", resourceCulture);
            }
        }

        public static string CommentReaction_HasAttachments {
            get {
                return ResourceManager.GetString("CommentReaction.HasAttachments", resourceCulture);
            }
        }

        public static string CommentReaction_Like_AudioComment_Body {
            get {
                return ResourceManager.GetString("CommentReaction.Like.AudioComment.Body", resourceCulture);
            }
        }

        public static string CommentReaction_Like_TextComment_Body {
            get {
                return ResourceManager.GetString("CommentReaction.Like.TextComment.Body", resourceCulture);
            }
        }

        public static string CycleActivation_Body {
            get {
                return ResourceManager.GetString("CycleActivation.Body", resourceCulture);
            }
        }

        public static string IssueDelegated_PersonalDirect_Title {
            get {
                return ResourceManager.GetString("IssueDelegated.PersonalDirect.Title", resourceCulture);
            }
        }

        public static string IssueDelegated_WorkgroupCollective_Title {
            get {
                return ResourceManager.GetString("IssueDelegated.WorkgroupCollective.Title", resourceCulture);
            }
        }

        public static string IssueDelegated_WorkgroupDirect_Title {
            get {
                return ResourceManager.GetString("IssueDelegated.WorkgroupDirect.Title", resourceCulture);
            }
        }

        public static string IssueFromStarredMessage_Body {
            get {
                return ResourceManager.GetString("IssueFromStarredMessage.Body", resourceCulture);
            }
        }

        public static string IssueFromStarredMessage_Title {
            get {
                return ResourceManager.GetString("IssueFromStarredMessage.Title", resourceCulture);
            }
        }

        public static string IssueMovedToReview_Body {
            get {
                return ResourceManager.GetString("IssueMovedToReview.Body", resourceCulture);
            }
        }

        public static string PingReceived_Body {
            get {
                return ResourceManager.GetString("PingReceived.Body", resourceCulture);
            }
        }

        public static string Reminder_Actions_Complete {
            get {
                return ResourceManager.GetString("Reminder.Actions.Complete", resourceCulture);
            }
        }

        public static string Reminder_Actions_Snooze {
            get {
                return ResourceManager.GetString("Reminder.Actions.Snooze", resourceCulture);
            }
        }

        public static string Reminder_Body {
            get {
                return ResourceManager.GetString("Reminder.Body", resourceCulture);
            }
        }

        public static string UserMobilization_1_Body {
            get {
                return ResourceManager.GetString("UserMobilization.1.Body", resourceCulture);
            }
        }

        public static string UserMobilization_2_Body {
            get {
                return ResourceManager.GetString("UserMobilization.2.Body", resourceCulture);
            }
        }

        public static string UserMobilization_3_Body {
            get {
                return ResourceManager.GetString("UserMobilization.3.Body", resourceCulture);
            }
        }
    }
}
