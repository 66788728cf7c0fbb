/*
 * Holds one comment for UI binding, with the author's name and email in a separate observable
 * type. Editability is computed on each read by comparing the author's email with the signed-in
 * user's email, and the UWP variant also requires running on UWP. Only RelatedToId, Created,
 * Deleted and the author's Name raise change notifications, and only when the new value differs.
 */
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MinoVan.Client.App.Models.Comment
{
    public class MinoVanComment : BasePropertyChanged
    {


        DateTimeOffset _created;
        DateTimeOffset? _deleted;
        Guid? _relatedToId;

        /// <summary>
        /// A plain field, so changes to it raise no notification.
        /// </summary>
        public List<User> SharedWith;

        public bool IsEditableOnAndroidIOS
        {

            get
            {
                // The check is ordinal and case-sensitive, so addresses that differ only in letter
                // case count as a different user, and a null User throws here.
                if (User.Emailaddress != MinoVanContext.Instance.GetLoginUserEmail)
                    return false;

                return true;
            }
        }
        public bool IsEditableOnUWP
        {
            get
            {
                // Every other platform returns false before the email is looked at, so this is
                // true only for the author on UWP.
                if (Device.RuntimePlatform != Device.UWP)
                {
                    return false;
                }
                else
                {
                    if (User.Emailaddress != MinoVanContext.Instance.GetLoginUserEmail)
                        return false;

                    return true;
                }
            }
        }

        public Guid? DecisionId { get; set; }
        public Guid? TaskId { get; set; }

        public Guid? TopicId { get; set; }

        public Guid? Id { get; set; }

        public Guid LocalIdentifier { get; set; }

        public Guid? RelatedToId
        {
            get
            {
                return _relatedToId;
            }
            set
            {
                if (_relatedToId != value)
                {
                    _relatedToId = value;
                    OnPropertyChanged(nameof(RelatedToId));
                }
            }
        }

        public Guid UserId { get; set; }
        public CommentUser User { get; set; }

        public string Comment { get; set; }
        public ShareType ShareType { get; set; }
        public CommentType CommentType { get; set; }

        public DateTimeOffset TimeLastModified { get; set; }

        public DateTimeOffset Created
        {
            get
            {
                return _created;
            }
            set
            {
                if (_created != value)
                {
                    _created = value;
                    OnPropertyChanged(nameof(Created));
                }
            }
        }
        public DateTimeOffset? Deleted
        {
            get
            {
                return _deleted;
            }
            set
            {
                if (_deleted != value)
                {
                    _deleted = value;
                    OnPropertyChanged(nameof(Deleted));
                }
            }
        }
        /// <summary>
        /// Set separately from Deleted, and it raises no notification.
        /// </summary>
        public bool DeletedOnServer { get; set; }
    }

    /// <summary>
    /// Only Name notifies; Emailaddress is a plain property that the editability checks above
    /// compare.
    /// </summary>
    public class CommentUser : BasePropertyChanged
    {
        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Emailaddress { get; set; }
    }
}
