/*
 * A topic shaped for UI binding: title, description, nested subtopics, tasks, decisions,
 * attachments and observable comments, plus UI-only state. Title, TopicPostion, the Have* icon
 * flags, IsSelected, SubTopics and Comments raise change notifications, most of them only on real
 * change. TopicInListString rebuilds the list label on every read from PlaceInList and the two
 * ancestor places, using the current meeting's render type from MinoVanContext. GetPlaceInList
 * picks the level for each part and GetPlaceInListAsString formats it.
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.ViewModels;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.Models
{
    public class Topic : BasePropertyChanged
    {
        TopicPostion _topicPostion;
        /// <summary>
        /// Private auto-properties act as the backing stores for the notifying properties below.
        /// </summary>
        bool _haveDescription { get; set; }
        bool _haveDecision { get; set; }
        bool _haveTask { get; set; }
        bool _haveAttachment { get; set; }
        bool _haveComment { get; set; }
        string _title { get; set; }
        ObservableCollection<MinoVanComment> _comments { get; set; }
        ObservableCollection<Topic> _subTopics { get; set; }
        public Guid Id { get; set; }
        public int TenantId { get; set; }
        public Tenant Tenant { get; set; }
        public Guid BaseMeetingId { get; set; }
        public BaseMeeting BaseMeeting { get; set; }
        public TopicPostion TopicPostion
        {
            get
            {
                return _topicPostion;
            }
            set
            {
                // Notifies on every set, even when the value has not changed.
                _topicPostion = value;
                OnPropertyChanged("TopicPostion");
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // A null assignment is ignored, keeping the old title and raising nothing. Other
                // values are trimmed and get one leading space, so "  a b " becomes " a b".
                if (value == null) return;
                _title = " " + value.Trim();
                OnPropertyChanged("Title");
            }
        }
        public string Description { get; set; }
        public int PlaceInList { get; set; }
        public string ParentTopicId { get; set; }
        public Topic ParentTopic { get; set; }
        public ObservableCollection<Topic> SubTopics
        {
            get
            {
                return _subTopics;
            }
            set
            {
                // The check compares references: assigning a different collection notifies even if
                // it holds the same items, while edits inside a collection are reported only by
                // the collection itself.
                if (_subTopics == value) return;
                _subTopics = value;
                OnPropertyChanged("SubTopics");
            }
        }

        public List<Attachment> Attachments { get; set; }
        public List<MinoVanTask> Tasks { get; set; }
        public List<Decision> Decisions { get; set; }
        public string MinutesText { get; set; }
        public ObservableCollection<MinoVanComment> Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                // Uses the same reference check as SubTopics.
                if (_comments == value) return;
                _comments = value;
                OnPropertyChanged("Comments");
            }
        }


        public DateTime TimeLastModified { get; set; }
        public bool ShowDetails { get; set; } // UI
        public string ViewTab { get; set; }//UI tabview
        public string CommentText { get; set; } //UI latest comment

        public int CommentCount { get; set; } //UI latest comment

        //UI Numbered List
        public int ParentOfParentPlaceInList { get; set; }
        /// <summary>
        /// Zero here and in ParentOfParentPlaceInList means no ancestor at that depth;
        /// GetPlaceInList skips or ignores a zero level.
        /// </summary>
        public int ParentPlaceInList { get; set; }

        /// <summary>
        /// Recomputed on each read and raises no notification, so a bound label refreshes only when
        /// something re-reads it after the places or the render type change.
        /// </summary>
        public string TopicInListString => GetPlaceInList(MinoVanContext.Instance.CurrentMeeting_NumberedListRenderType);

        //UI TOPIC HEDAER ICON COLOR
        public bool HaveDescription
        {
            get
            {
                return _haveDescription;
            }
            set
            {
                // Like the other Have* flags, this notifies only on change, and it is set directly
                // rather than derived from Description, Decisions, Tasks, Attachments or Comments.
                if (_haveDescription == value) return;
                _haveDescription = value;
                OnPropertyChanged("HaveDescription");
            }
        }
        public bool HaveDecision
        {
            get
            {
                return _haveDecision;
            }
            set
            {
                if (_haveDecision == value) return;
                _haveDecision = value;
                OnPropertyChanged("HaveDecision");
            }
        }

        public bool HaveTask
        {
            get
            {
                return _haveTask;
            }
            set
            {
                if (_haveTask == value) return;
                _haveTask = value;
                OnPropertyChanged("HaveTask");
            }
        }

        public bool HaveAttachment
        {
            get
            {
                return _haveAttachment;
            }
            set
            {
                if (_haveAttachment == value) return;
                _haveAttachment = value;
                OnPropertyChanged("HaveAttachment");
            }
        }

        public bool HaveComment
        {
            get
            {
                return _haveComment;
            }
            set
            {
                if (_haveComment == value) return;
                _haveComment = value;
                OnPropertyChanged("HaveComment");
            }
        }

        // IS SELECTED - Used for multiselect

        private bool _isSelected = false;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Notifies only on change, so selecting an already selected topic raises nothing.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }


        /// <summary>
        /// Builds the list label for this topic. Numbers joins all ancestor parts, e.g. 2,
        /// 1, 3 gives "2.1.3.". Other types show only the own place, styled by depth.
        /// </summary>
        private string GetPlaceInList(NumberedListRenderType numberedListRenderType) {

            int place = PlaceInList;
            int parentPlace = ParentPlaceInList;
            int grandparentPlace = ParentOfParentPlaceInList;

            string result = "";
            if (numberedListRenderType == NumberedListRenderType.Numbers) {
                // Each part's level is the count of '.'-separated pieces so far: "" gives 1, "2."
                // gives 2, "2.1." gives 3. In Numbers mode the formatter returns plain digits, so
                // the level has no effect.
                if (grandparentPlace != 0) result += GetPlaceInListAsString(grandparentPlace, result.Split('.').Length, numberedListRenderType);
                if (parentPlace != 0) result += GetPlaceInListAsString(parentPlace, result.Split('.').Length, numberedListRenderType);

                // A zero grandparent or parent is skipped but the own place never is: grandparent
                // 0, parent 4 and place 2 gives "4.2.".
                result += GetPlaceInListAsString(place, result.Split('.').Length, numberedListRenderType);

            }
            else {

                //get level
                int level = 1;
                // Depth depends only on which ancestor places are non-zero: a non-zero grandparent
                // gives level 3, otherwise a non-zero parent gives level 2, otherwise level 1. For
                // example, parent 3 and place 2 gives level 2, which Mixed formats with
                // NumberToAlphabeLowerCase.
                if (grandparentPlace != 0) level = 3;
                else if (grandparentPlace <= 1 && parentPlace != 0) level = 2;

                result = GetPlaceInListAsString(place, level, numberedListRenderType);

            }
            return result;
        }

        /// <summary>
        /// Formats one position for a level. Mixed uses 1., a., then roman numerals; MixedRoman
        /// uses roman, upper-case letters, then digits. Every other type, Numbers included,
        /// always gives plain digits.
        /// </summary>
        private string GetPlaceInListAsString(int value, int level, NumberedListRenderType numberedListRenderType) {
            switch (numberedListRenderType) {
                case NumberedListRenderType.Mixed:
                    if (level == 1) return value + ".";
                    if (level == 2) return ConverterAlphabet.NumberToAlphabeLowerCase(value) + ".";
                    // Level 3, and any higher level, uses roman numerals through ConverterRoman.
                    return ConverterRoman.To(value) + ".";
                case NumberedListRenderType.MixedRoman:
                    if (level == 1) return ConverterRoman.To(value) + ".";
                    if (level == 2) return ConverterAlphabet.NumberToAlphabeUpperCase(value) + ".";
                    // Here the deepest level falls back to plain digits, the reverse of Mixed.
                    return value + ".";
                default:
                    return value + ".";
            }

        }
    }
}
