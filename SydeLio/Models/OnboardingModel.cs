/*
 * Describes one onboarding page with a title, content and image; the second constructor adds a
 * visible button with its text and an optional link.
 */
namespace SydeLio.Models
{
    using System;

    public class OnboardingModel
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
        public bool IsAnimated { get; set; }
        public bool IsButtonVisible { get; set; }
        public string ButtonText { get; set; }
        public string ButtonUrl { get; set; }
        public OnboardingModel(string title, string content, string imageUrl)
        {
            Title = title;
            Content = content;
            ImageUrl = imageUrl;
            // Case-sensitive suffix test, so ".GIF" is not treated as animated; a null imageUrl
            // throws here.
            IsAnimated = imageUrl.EndsWith(".gif"); // simple check
            IsButtonVisible = false;
        }

        public OnboardingModel(string title, string content, string imageUrl, string btnText, string btnUrl = null) : this(title, content, imageUrl)
        {
            // Set after the chained constructor, so the button shows even when btnUrl is left
            // null.
            IsButtonVisible = true;
            ButtonText = btnText;
            ButtonUrl = btnUrl;
        }
    }
}
