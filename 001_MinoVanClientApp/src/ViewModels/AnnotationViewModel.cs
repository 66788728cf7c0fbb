/*
 * Wraps an XFDF annotation for binding: constructors copy or set the annotation fields, then parse
 * the XFDF XML to derive a display color and a shortened comment, and Update re-parses after the
 * XFDF changes. Setters raise change events only on real changes, together with dependent display
 * values such as the title and accent color. Sharing settings are rebuilt from either user view
 * models or plain users.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using MinoVan.Models.Shared;
using MinoVan.Client.App.Utilities;

namespace MinoVan.Client.App.ViewModels
{
    public class AnnotationViewModel : XfdfPdfAnnotation, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;        

        public AnnotationViewModel()
        {
            this.Selected = false;
            this.SharingSettings = new AnnotationSharingSettingsViewModel();
        }
        /// <summary>
        /// Unlike the other constructor, this one keeps Created and TimeLastModified from the given
        /// annotation and derives only color and comment from its XFDF, which must parse as XML.
        /// </summary>
        public AnnotationViewModel(XfdfPdfAnnotation annotation, List<User> allUsers, bool authoredByCurrentUser)
        {
            this.SharingSettings = new AnnotationSharingSettingsViewModel();
            SetAnnotationProperties(annotation, allUsers);                        
            this.AuthoredByCurrentUser = authoredByCurrentUser;

            XDocument xDoc = XDocument.Parse(this.XFDFString);
            mapXfdfColor(xDoc);
            mapComment(xDoc);
        }
        public AnnotationViewModel(
            string stringId,
            int pageNumber,
            AnnotationType annotationType,
            string xfdfString,
            Guid attachmentId,
            string authorName,
            Guid meetingId
            )
        {
            this.Selected = false;
            this.XFDFString = xfdfString;
            this.StringId = stringId;
            this.UniqueIdentifier = Guid.Empty;
            this.AttachmentId = attachmentId;
            this.MeetingId = meetingId;
            // This setter stores the name in Author; with AuthoredByCurrentUser true the title
            // shows only the comment.
            this.AnnotationTitle = authorName;
            this.AuthoredByCurrentUser = true;
            // Assumes the id holds at least one underscore and the author email follows the first
            // one; an id without one throws IndexOutOfRangeException.
            this.AuthorEmail = stringId.Split(new[] { '_' }, 2)[1];
            this.Page = pageNumber;
            this.Type = annotationType;
            this.SharingSettings = new AnnotationSharingSettingsViewModel();

            mapXfdfProperties();
        }

        /// <summary>
        /// Parses XFDFString and reads the root's creationdate and date attributes into Created and
        /// TimeLastModified; both attributes must exist, since Value is read straight off
        /// Attribute, which returns null for a missing one.
        /// </summary>
        private void mapXfdfProperties()
        {
            XDocument xDoc = XDocument.Parse(this.XFDFString);
            XElement rootElement = xDoc.Root;

            string timeCreated = rootElement.Attribute(XName.Get("creationdate")).Value;
            string timeModified = rootElement.Attribute(XName.Get("date")).Value;

            this.Created = timeCreated.ConvertXfdfDateTime();
            this.TimeLastModified = timeModified.ConvertXfdfDateTime();

            mapXfdfColor(xDoc);
            mapComment(xDoc);
        }

        private void mapXfdfColor(XDocument xDocument)
        {
            XElement rootElement = xDocument.Root;
            // The color attribute wins; TextColor is read only when color is absent, and white is
            // used when neither exists.
            string xfdfRgb = rootElement.Attribute(XName.Get("color"))?.Value ?? rootElement.Attribute(XName.Get("TextColor"))?.Value;

            if (xfdfRgb != null)
            {
                AnnotationColor = Color.FromHex(xfdfRgb);
            }
            else
            {
                AnnotationColor = Color.White;                
            }            
        }
        
        private void mapComment(XDocument xDocument)
        {
            XElement rootElement = xDocument.Root;

            // Matching on LocalName finds a namespaced contents element too; only the first such
            // child is used.
            string comment = rootElement.Elements()?.FirstOrDefault(e => e.Name.LocalName == "contents")?.Value;

            if (!string.IsNullOrEmpty(comment))
            {
                // Caps the shown comment at 100 characters: a 150-character comment becomes its
                // first 100 plus "..." (103 characters), while one of exactly 100 is kept whole
                // with no ellipsis.
                var commentLength = comment.Length > 100 ? 100 : comment.Length;
                AnnotationComment = comment.Substring(0, commentLength) + (comment.Length > 100 ? "..." : "");
            }
            else
            {
                // With no contents element or an empty one, an earlier comment is cleared so a
                // re-parsed annotation does not keep stale text.
                if (!string.IsNullOrEmpty(AnnotationComment))
                    AnnotationComment = null;
            }

            
        }

        /// <summary>
        /// Re-derives created and modified times, color and comment from the new XFDF; fields such
        /// as Page or the sharing settings stay as they were.
        /// </summary>
        public void Update(string xfdfString)
        {
            this.XFDFString = xfdfString;

            mapXfdfProperties();
        }
        
        #region getters and setters        

        /// <summary>
        /// Private auto-properties like this one serve as backing stores for the public properties
        /// that raise change notifications.
        /// </summary>
        private bool selected { get; set; }
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                    // SelectedItemColorAccent is computed from Selected, so its binding is
                    // refreshed together with it.
                    OnPropertyChanged("SelectedItemColorAccent");
                }
            }
        }

        public Color SelectedItemColorAccent
        {
            get
            {
                return this.Selected ? Color.FromHex("#1f615f") : Color.FromHex("#e5e5e5");
            }
        }

        public ImageSource AnnotationIconResource
        {
            get
            {
                return ImageSource.FromFile(Helpers.EnumExtensions.GetAnnotationIconResourcePath(this.Type));
            }
        }

        public string AnnotationTitle
        {
            get
            {
                // Appends the author only for someone else's annotation: comment "Check page" with
                // author "reviewer" gives "Check page - reviewer", an empty comment gives just
                // "reviewer", and the current user's own annotation shows only "Check page".
                return this.AnnotationComment + (!this._authoredByCurrentUser ? (!string.IsNullOrEmpty(this.AnnotationComment) ? " - " : "") + this.Author : "");
            }
            set
            {
                // The setter writes Author, not the comment, so the getter can return something
                // other than the assigned value.
                if (this.Author != value)
                {
                    this.Author = value;
                    OnPropertyChanged("AnnotationTitle");
                }
            }
        }

        private bool _authoredByCurrentUser { get; set; }
        public bool AuthoredByCurrentUser
        {
            get
            {
                return this._authoredByCurrentUser;
            }
            set
            {
                if (this._authoredByCurrentUser != value)
                {
                    this._authoredByCurrentUser = value;
                    OnPropertyChanged("AuthoredByCurrentUser");
                    // The title's author suffix depends on this flag, so it is refreshed too.
                    OnPropertyChanged("AnnotationTitle");
                }
            }
        }

        private Color annotationColor { get; set; }
        public Color AnnotationColor
        {
            get
            {
                return this.annotationColor;
            }
            set
            {
                if (this.annotationColor != value)
                {
                    this.annotationColor = value;
                    OnPropertyChanged("AnnotationColor");
                }
            }
        }

        private string annotationComment { get; set; }
        public string AnnotationComment
        {
            get
            {
                return this.annotationComment;
            }
            set
            {
                if (this.annotationComment != value)
                {
                    this.annotationComment = value;
                    OnPropertyChanged("AnnotationTitle");
                    OnPropertyChanged("AnnotationComment");
                }
            }
        }

        private AnnotationSharingSettingsViewModel sharingSettings;
        public AnnotationSharingSettingsViewModel SharingSettings
        {
            get
            {
                return this.sharingSettings;
            }
            set
            {
                if (this.sharingSettings != value)
                {
                    this.sharingSettings = value;
                    OnPropertyChanged("SharingSettings");
                }
            }
        }
        #endregion

        /// <summary>
        /// Takes explicit names rather than caller names, since this class declares its own event
        /// instead of deriving from BasePropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// SharedList becomes the email addresses of the selected users, and each user is copied
        /// into a new UserViewModel so the existing settings object holds no reference to the
        /// caller's items.
        /// </summary>
        public void SetSharingSettings(ShareType shareType, IEnumerable<UserViewModel> users)
        {
            this.ShareType = shareType;
            this.SharedList = users.Where(u => u.Selected).Select(u => u.Emailaddress).ToList();

            this.SharingSettings.ShareType = shareType;
            // Clearing first keeps a repeated call from duplicating users in the same settings
            // object.
            this.SharingSettings.Users.Clear();

            foreach (var user in users)
            {
                this.SharingSettings.Users.Add(new UserViewModel() {Name = user.Name, Emailaddress = user.Emailaddress, Selected = user.Selected});
            }
        }

        /// <summary>
        /// A null allUsers sets only SharedList and ShareType and leaves the current
        /// SharingSettings untouched; otherwise the settings object is replaced and each user is
        /// marked selected when its email appears in sharedList, which then must not be null.
        /// </summary>
        public void SetSharingSettings(ShareType shareType, List<string> sharedList, IEnumerable<User> allUsers)
        {
            this.SharedList = sharedList;
            this.ShareType = shareType;

            if (allUsers == null) return;

            this.SharingSettings = new AnnotationSharingSettingsViewModel();
            this.SharingSettings.ShareType = this.ShareType = shareType;

            foreach (var user in allUsers)
            {
                // Matching uses exact string equality, so addresses that differ only in letter
                // case count as not shared.
                this.SharingSettings.Users.Add(new UserViewModel(user) { Selected = sharedList.Any(s => s == user.Emailaddress) });
            }
        }

        /// <summary>
        /// Resets Selected to false, copies the source annotation's fields, and applies sharing
        /// last through SetSharingSettings, so a null allUsers skips rebuilding the user list.
        /// </summary>
        public void SetAnnotationProperties (XfdfPdfAnnotation annotation, List<User> allUsers)
        {
            this.Selected = false;
            this.StringId = annotation.StringId;
            this.XFDFString = annotation.XFDFString;
            this.UniqueIdentifier = annotation.UniqueIdentifier;
            this.AttachmentId = annotation.AttachmentId;
            this.MeetingId = annotation.MeetingId;
            this.Page = annotation.Page;
            this.Type = annotation.Type;
            this.Created = annotation.Created;
            this.TimeLastModified = annotation.TimeLastModified;
            this.Author = annotation.Author;
            this.AuthorEmail = annotation.AuthorEmail;
            this.Deleted = annotation.Deleted;
            this.SetSharingSettings(annotation.ShareType, annotation.SharedList, allUsers);
        }

        /// <summary>
        /// Returns a base-type XfdfPdfAnnotation built from this one, so it carries no view-model
        /// state such as selection or the sharing view model.
        /// </summary>
        public XfdfPdfAnnotation CleanCopy()
        {
            return new XfdfPdfAnnotation(this);
        }
    }
}
