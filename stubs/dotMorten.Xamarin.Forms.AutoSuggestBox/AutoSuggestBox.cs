// Stand-in for dotMorten.Xamarin.Forms.AutoSuggestBox (not served here): a text box offering
// suggestions. Whatever shows the screen calls TypeText (the user typed), ChooseSuggestion and
// SubmitQuery; setting Text from code reports ProgrammaticChange.
using System;
using System.Collections;
using Xamarin.Forms;

namespace dotMorten.Xamarin.Forms
{
    public enum AutoSuggestionBoxTextChangeReason
    {
        UserInput,
        ProgrammaticChange,
        SuggestionChosen,
    }

    public class AutoSuggestBoxTextChangedEventArgs : EventArgs
    {
        internal AutoSuggestBoxTextChangedEventArgs(AutoSuggestionBoxTextChangeReason reason)
        {
            Reason = reason;
        }

        public AutoSuggestionBoxTextChangeReason Reason { get; }
    }

    public class AutoSuggestBoxSuggestionChosenEventArgs : EventArgs
    {
        internal AutoSuggestBoxSuggestionChosenEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    public class AutoSuggestBoxQuerySubmittedEventArgs : EventArgs
    {
        internal AutoSuggestBoxQuerySubmittedEventArgs(string queryText, object chosenSuggestion)
        {
            QueryText = queryText;
            ChosenSuggestion = chosenSuggestion;
        }

        public string QueryText { get; }
        public object ChosenSuggestion { get; }
    }

    public class AutoSuggestBox : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoSuggestBox), "",
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b).OnTextChanged());

        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), "");

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AutoSuggestBox));

        private AutoSuggestionBoxTextChangeReason changeReason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
        private object chosenSuggestion;

        public event EventHandler<AutoSuggestBoxTextChangedEventArgs> TextChanged;
        public event EventHandler<AutoSuggestBoxSuggestionChosenEventArgs> SuggestionChosen;
        public event EventHandler<AutoSuggestBoxQuerySubmittedEventArgs> QuerySubmitted;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The user typed: the box now holds text.</summary>
        public void TypeText(string text) => SetText(text, AutoSuggestionBoxTextChangeReason.UserInput);

        /// <summary>The user picked one of ItemsSource: it is announced and its text fills the box.</summary>
        public void ChooseSuggestion(object item)
        {
            chosenSuggestion = item;
            SuggestionChosen?.Invoke(this, new AutoSuggestBoxSuggestionChosenEventArgs(item));
            SetText(item?.ToString() ?? "", AutoSuggestionBoxTextChangeReason.SuggestionChosen);
        }

        /// <summary>The user pressed enter: the text is submitted, with the suggestion chosen for it, if any.</summary>
        public void SubmitQuery()
        {
            QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs(Text, chosenSuggestion));
        }

        private void SetText(string text, AutoSuggestionBoxTextChangeReason reason)
        {
            changeReason = reason;
            try
            {
                Text = text;
            }
            finally
            {
                changeReason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
            }
        }

        private void OnTextChanged()
        {
            if (changeReason != AutoSuggestionBoxTextChangeReason.SuggestionChosen)
            {
                chosenSuggestion = null;
            }
            TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs(changeReason));
        }
    }
}
