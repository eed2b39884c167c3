/*
 * Builds the account details screen in code as a grid of category, name, username, password,
 * strength, last-updated date, action buttons and an encryption notice, with an advert row below.
 * Each shown value is bound to the page's view model, while styles, colors, fonts and translated
 * text come from application resources by key. Small factories build the repeated icon buttons,
 * column separators and menu captions.
 */
using mPass.Controls;
using mPass.Converters;
using mPass.Helpers;
using mPass.ViewModels;
using Xamarin.Forms;

namespace mPass.Views
{
    public partial class AccountDetailsPage : ContentPage
    {
        public AccountDetailsPage()
        {
            InitializeComponent();
            // Bindings are set before BindingContext exists; they resolve once the view model is
            // assigned here.
            BindingContext = new AccountDetailsViewModel();
        }

        private void InitializeComponent()
        {
            var shortCodeConverter = new ShortCodeConverter();
            var shortCodeVisibilityConverter = new ShortCodeVisibilityConverter();

            Resources = new ResourceDictionary
            {
                { "ShortCodeConverter", shortCodeConverter },
                { "ShortCodeVisibilityConverter", shortCodeVisibilityConverter }
            };

            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(BackgroundColorProperty, "BackgroundWhiteColor");

            string mediumFont = GetResource<OnPlatform<string>>("MediumFont");

            // Category and favourite
            var categoryLabel = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            categoryLabel.SetBinding(Label.TextProperty, "SelectedAccount.Category");
            categoryLabel.SetBinding(Label.TextColorProperty, "CurrentColor");

            var categoryFrame = new Frame
            {
                Style = GetResource<Style>("CategoryFrame"),
                Content = categoryLabel
            };
            categoryFrame.SetBinding(Frame.BorderColorProperty, "CurrentColor");

            var favoriteButton = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center
            };
            favoriteButton.SetBinding(ImageButton.SourceProperty, "FavImage");
            favoriteButton.SetBinding(ImageButton.CommandProperty, "FavoriteCommand");

            var favoriteLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 20,
                HorizontalOptions = LayoutOptions.End,
                Children = { favoriteButton }
            };

            var categoryGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { categoryFrame, favoriteLayout }
            };

            // Thumbnail and account name
            var thumbnailImage = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            thumbnailImage.SetBinding(Image.SourceProperty, "SelectedAccount.ImageThumbnail");

            var shortCodeLabel = new Label
            {
                FontSize = 25,
                FontFamily = GetResource<OnPlatform<string>>("LightFont"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            shortCodeLabel.SetBinding(Label.TextProperty, new Binding("SelectedAccount.AccountName", converter: shortCodeConverter));
            shortCodeLabel.SetBinding(IsVisibleProperty, new Binding("SelectedAccount.ImageThumbnail", converter: shortCodeVisibilityConverter));
            shortCodeLabel.SetBinding(Label.TextColorProperty, "CurrentColor");

            var thumbnailGrid = new Grid
            {
                HeightRequest = 40,
                WidthRequest = 40,
                Children = { thumbnailImage, shortCodeLabel }
            };

            var accountNameLabel = new Label
            {
                FontFamily = mediumFont,
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            accountNameLabel.SetBinding(Label.TextProperty, "SelectedAccount.AccountName");
            accountNameLabel.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");

            var accountLayout = new StackLayout
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                Children = { thumbnailGrid, accountNameLabel }
            };
            Grid.SetRow(accountLayout, 1);

            // Username
            var usernameCaption = new Label
            {
                Text = Translate("UsernameText"),
                Opacity = 0.5,
                FontSize = 14
            };
            usernameCaption.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");

            var usernameLabel = new Label
            {
                FontSize = 15,
                FontFamily = mediumFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            usernameLabel.SetBinding(Label.TextProperty, "SelectedAccount.Username");
            usernameLabel.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");

            var usernameLayout = new StackLayout
            {
                Spacing = 5,
                Children = { usernameCaption, usernameLabel }
            };
            Grid.SetRow(usernameLayout, 2);

            // Password
            var passwordCaption = new Label
            {
                Text = Translate("PasswordText"),
                TextColor = Color.Black,
                Opacity = 0.5,
                FontSize = 14
            };

            var passwordLabel = new Label
            {
                FontFamily = mediumFont,
                FontSize = 15,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            passwordLabel.SetBinding(Label.TextProperty, "SelectedAccount.Password");
            passwordLabel.SetBinding(IsVisibleProperty, "ShowPassword");

            var maskedPasswordLabel = new Label
            {
                Text = "**********",
                FontSize = 15,
                FontFamily = mediumFont,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            maskedPasswordLabel.SetBinding(IsVisibleProperty, "IsPassword");

            var passwordLayout = new StackLayout
            {
                Spacing = 5,
                Children = { passwordCaption, passwordLabel, maskedPasswordLabel }
            };
            Grid.SetRow(passwordLayout, 3);

            // Password strength
            var strengthCaption = new Label
            {
                Text = Translate("PasswordStrengthText"),
                Opacity = 0.5,
                FontSize = 14
            };
            strengthCaption.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");

            var strengthLabel = new Label
            {
                FontSize = 15,
                FontFamily = mediumFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            strengthLabel.SetBinding(Label.TextProperty, "SelectedAccount.Strength");
            strengthLabel.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");

            var strengthLayout = new StackLayout
            {
                Spacing = 5,
                Children = { strengthCaption, strengthLabel }
            };
            strengthLayout.SetBinding(IsVisibleProperty, "IsPremium");
            Grid.SetRow(strengthLayout, 4);

            // Last updated
            var lastUpdatedValueSpan = new Span
            {
                FontSize = 10,
                FontFamily = mediumFont
            };
            lastUpdatedValueSpan.SetBinding(Span.TextProperty, new Binding("SelectedAccount.LastUpdated", stringFormat: ": {0:dd MMM yyyy}"));

            var lastUpdatedLabel = new Label
            {
                FontSize = 10,
                Opacity = 0.3,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Translate("LastUpdatedText") },
                        lastUpdatedValueSpan
                    }
                }
            };
            lastUpdatedLabel.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");
            Grid.SetRow(lastUpdatedLabel, 5);

            // Account actions
            var showPasswordButton = CreateIconButton(GetResource<string>("Eye"), "ProcessPasswordCommand");

            var editButton = CreateIconButton("\uF304", "EditCommand");
            Grid.SetColumn(editButton, 1);

            var deleteButton = CreateIconButton("\uF2ED", "DeleteCommand");
            Grid.SetColumn(deleteButton, 2);

            var actionsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children =
                {
                    showPasswordButton,
                    editButton,
                    deleteButton,
                    CreateSeparator(1),
                    CreateSeparator(2)
                }
            };

            var actionsFrame = new Frame
            {
                Style = GetResource<Style>("ControlFrame"),
                Content = actionsGrid
            };

            var actionsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                Children = { actionsFrame, CreateMenuCaption("AccountMenuText", mediumFont) }
            };

            // Copy
            var copyButton = CreateIconButton("\uF0C5", "CopyCommand");
            Grid.SetColumn(copyButton, 1);

            var copyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            copyTap.SetBinding(TapGestureRecognizer.CommandProperty, "CopyCommand");

            var copyFrame = new Frame
            {
                Style = GetResource<Style>("SingleControlFrame"),
                Content = copyButton
            };
            copyFrame.GestureRecognizers.Add(copyTap);

            var copyLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                Children = { copyFrame, CreateMenuCaption("CopyText", mediumFont) }
            };

            var controlsLayout = new StackLayout
            {
                Margin = new Thickness(0, 30),
                Orientation = StackOrientation.Horizontal,
                Spacing = 30,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Children = { actionsLayout, copyLayout }
            };
            Grid.SetRow(controlsLayout, 6);

            // Encryption notice
            var encryptedLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 20),
                Text = Translate("DataEncryptedText"),
                TextColor = Color.FromRgb(49, 112, 67),
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(encryptedLabel, 7);

            var detailsGrid = new Grid
            {
                RowSpacing = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    categoryGrid,
                    accountLayout,
                    usernameLayout,
                    passwordLayout,
                    strengthLayout,
                    lastUpdatedLabel,
                    controlsLayout,
                    encryptedLabel
                }
            };

            // Advert
            var advertView = new AdvertView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            advertView.SetBinding(AdvertView.AdUnitIdProperty, "AdUnitId");
            advertView.SetBinding(IsVisibleProperty, "ShowAds");
            Grid.SetRow(advertView, 1);

            var rootGrid = new Grid
            {
                Margin = new Thickness(30, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { detailsGrid, advertView }
            };

            Content = new ContentView
            {
                ControlTemplate = GetResource<ControlTemplate>("GeneralTemplate"),
                Content = rootGrid
            };
        }

        private static ImageButton CreateIconButton(string glyph, string commandPath)
        {
            var icon = new FontImageSource
            {
                FontFamily = GetResource<OnPlatform<string>>("IconFontSolid"),
                Glyph = glyph
            };
            icon.SetBinding(FontImageSource.ColorProperty, "CurrentColor");

            var button = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = icon
            };
            // The command is bound by path, so it resolves only once the page's BindingContext is
            // assigned.
            button.SetBinding(ImageButton.CommandProperty, commandPath);

            return button;
        }

        private static BoxView CreateSeparator(int column)
        {
            var separator = new BoxView
            {
                WidthRequest = 0.5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(BackgroundColorProperty, "ControlBorderColor");
            // Anchored to the left edge of columns 1 and 2, the separators draw lines between the
            // three action buttons.
            Grid.SetColumn(separator, column);

            return separator;
        }

        private static Label CreateMenuCaption(string textKey, string fontFamily)
        {
            var caption = new Label
            {
                Text = Translate(textKey),
                FontFamily = fontFamily,
                FontSize = 11,
                Opacity = 0.4,
                HorizontalOptions = LayoutOptions.Center
            };
            caption.SetDynamicResource(Label.TextColorProperty, "TextBlackColor");

            return caption;
        }

        private static string Translate(string key)
        {
            // The extension is used outside XAML with no service provider, and its result is cast
            // to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A missing key or a stored value of another type throws rather than yielding a
            // default.
            return (T)Application.Current.Resources[key];
        }
    }
}
