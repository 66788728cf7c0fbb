/*
 * Models a task on top of BaseMeeting. It holds a reference number, status, priority, due date,
 * assignees, tags and comments, plus links to its meeting, meeting type and topic. Setters keep
 * display text in step with the data: Status and Priority write localization keys into
 * StatusString and PriorityString, and AssignedTo builds AssignedToString and sets IsAssignToMe by
 * checking against the signed-in user's email. Each notifying setter acts only when the value
 * actually changes, so setting the same value again leaves the derived text as it is.
 */
using MinoVan.Models.Shared.Enums;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Models.Comment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MinoVan.Client.App.Models
{
    public class MinoVanTask : BaseMeeting
    {
        private DateTime? _dueDate;
        private List<User> _assignedTo;
        private ObservableCollection<MinoVanComment> _comments;
        private string _assignedToString;
        private string _priorityString;
        /// <summary>
        /// Computed on each read from ReferenceNumber and AssignedToString. It raises no
        /// notification of its own, so a bound view does not refresh it when either part changes.
        /// </summary>
        public string TaskDetailString => ReferenceNumber + " - " + AssignedToString;
        private Status _status;
        private Priority _priority;
        public string _statusString;
        private bool _isAssignToMe;
        private bool _isSelected = false;
        public bool IsAssignToMe
        {
            get => _isAssignToMe;
            set
            {
                if (_isAssignToMe != value)
                {
                    _isAssignToMe = value;
                    OnPropertyChanged(nameof(IsAssignToMe));
                }
            }
        }
        /// <summary>
        /// A plain property with no notification, even though TaskDetailString is built from it.
        /// </summary>
        public string ReferenceNumber { get; set; }
        public Guid MeetingTypeId { get; set; }
        public MeetingType MeetingType { get; set; }
        public Guid? TopicId { get; set; }
        public Topic Topic { get; set; }
        public Status Status
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    // The new status is stored before the switch, so StatusString is announced
                    // before Status itself.
                    _status = value;
                    // Maps the status to a localization key. Undefined and unknown values leave the
                    // previous StatusString in place, so it can go stale.
                    switch (_status)
                    {
                        case Status.Undefined:
                            break;
                        case Status.NotStarted:
                            StatusString = "STATUS_NOTSTARTED";
                            break;
                        case Status.InProgress:
                            StatusString = "STATUS_INPROGRESS";
                            break;
                        case Status.Completed:
                            StatusString = "STATUS_COMPLETED";
                            break;
                        case Status.Deferred:
                            StatusString = "STATUS_DEFERRED";
                            break;
                        case Status.WaitingOnSomeoneElse:
                            StatusString = "STATUS_WAITING";
                            break;
                        case Status.Approved:
                            StatusString = "STATUS_APPROVED";
                            break;
                        default:
                            break;
                    }
                    OnPropertyChanged(nameof(Status));
                }
            }
        }
        public string StatusString
        {
            get => _statusString;
            set
            {
                if (_statusString != value)
                {
                    _statusString = value;
                    OnPropertyChanged(nameof(StatusString));
                }
            }
        }
        public Priority Priority
        {
            get => _priority;
            set
            {
                if (_priority != value)
                {
                    // Likewise, the priority is stored first, and PriorityString is announced
                    // ahead of Priority.
                    _priority = value;
                    // Priority maps the same way; Undefined keeps the old PriorityString.
                    switch (_priority)
                    {
                        case Priority.Undefined:
                            break;
                        case Priority.Low:
                            PriorityString = "PRIORITY_LOW";
                            break;
                        case Priority.Normal:
                            PriorityString = "PRIORITY_NORMAL";
                            break;
                        case Priority.High:
                            PriorityString = "PRIORITY_HIGH";
                            break;
                        default:
                            break;
                    }
                    OnPropertyChanged(nameof(Priority));
                }
            }
        }
        public string PriorityString
        {
            get => _priorityString;
            set
            {
                if (_priorityString != value)
                {
                    _priorityString = value;
                    OnPropertyChanged(nameof(PriorityString));
                }
            }
        }
        /// <summary>
        /// Completed and Progress are plain values set apart from Status; nothing here keeps them
        /// in step with it.
        /// </summary>
        public bool Completed { get; set; }
        public int Progress { get; set; }
        public DateTime? DueDate
        {
            get => _dueDate;
            set
            {
                // As a nullable comparison, going from null to a date or from a date to null
                // counts as a change and is announced.
                if (_dueDate != value)
                {
                    _dueDate = value;
                    OnPropertyChanged(nameof(DueDate));
                }
            }
        }
        public List<Tag> Tags { get; set; }
        public List<User> AssignedTo
        {
            get => _assignedTo;
            set
            {
                if (_assignedTo != value)
                {
                    _assignedTo = value;
                    // A null list and an empty list are handled alike: the task is not assigned to
                    // the current user and gets the not-assigned text.
                    if(_assignedTo != null && _assignedTo.Count!=0)
                    {
                        // Matches when any assignee has a non-empty email equal to the signed-in
                        // user's email, ignoring case. Assignees without an email never match.
                        IsAssignToMe = _assignedTo.Any(assingedToList => !string.IsNullOrEmpty(assingedToList.Emailaddress) && assingedToList.Emailaddress.Equals(MinoVanContext.Instance.GetLoginUserEmail, StringComparison.InvariantCultureIgnoreCase));
                        // Reads through the AssignedTo getter, which already returns the new list.
                        // With three assignees, the text is the localized ASSIGNEDTO label, the
                        // first assignee's name and " (+2)". With one assignee, it is the label
                        // and that name alone.
                        if (AssignedTo.Count - 1 != 0)
                        {
                            // Only the first assignee is named, so the order of the list decides
                            // who that is.
                            AssignedToString = Localization.Localize("ASSIGNEDTO") + " " + _assignedTo[0].Name + " (+" + (AssignedTo.Count - 1).ToString() + ")";
                        }
                        else
                        {
                            AssignedToString = Localization.Localize("ASSIGNEDTO") + " " + _assignedTo[0].Name;
                        }
                    }
                    else
                    {
                        IsAssignToMe = false;
                        AssignedToString = Localization.Localize("TASKNOTASSIGNED");
                    }
                   
                    // The derived AssignedToString and IsAssignToMe are announced first, then
                    // AssignedTo.
                    OnPropertyChanged(nameof(AssignedTo));
                }
            }
        }
        
          
        public string AssignedToString
        {
            get => _assignedToString;
            set
            {
                if (_assignedToString != value)
                {
                    _assignedToString = value;
                    OnPropertyChanged(nameof(AssignedToString));
                }
            }
        }
        public ObservableCollection<MinoVanComment> Comments
        {
            get => _comments;
            set
            {
                // Replacing the collection is announced; comments added to it raise the
                // collection's own events instead.
                if (_comments != value)
                {
                    _comments = value;
                    OnPropertyChanged(nameof(Comments));
                }
            }
        }
        public Guid MeetingId { get; set; }
        public string MeetingTitle { get; set; }
        public Meeting Meeting { get; set; }
        public bool HideJumpToMeeting { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
