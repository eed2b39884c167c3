using mPass.Models;
using System.Collections.Generic;

namespace mPass.ViewModels
{
    /// <summary>
    /// The first screen for new users: the walkthrough items, and LoginViewModel's commands that
    /// open the sign-up and sign-in pages.
    /// </summary>
    public class WalkthroughViewModel : LoginViewModel
    {
        public List<Walkthrough> WalkthroughItems { get; }

        public WalkthroughViewModel()
        {
            WalkthroughItems = new List<Walkthrough>
            {
                new Walkthrough { Heading = GetTranslation("WalkthroughText1"), Caption = GetTranslation("WalkthroughCaptionText1"), Image = "vault.png" },
                new Walkthrough { Heading = GetTranslation("WalkthroughText2"), Caption = GetTranslation("WalkthroughCaptionText2"), Image = "report.png" },
                new Walkthrough { Heading = GetTranslation("WalkthroughText3"), Caption = GetTranslation("WalkthroughCaptionText3"), Image = "generate.png" }
            };
        }
    }
}
