/*
 * Shows the help page chosen through the "pageType" navigation query. Setting PageType starts
 * Init, which first shows a loading spinner. Init then fetches markdown for that page type,
 * converts it to HTML with Markdig and puts the result into Content for a web view. Blank content,
 * or any exception, replaces the page with a short message saying help is unavailable.
 */
using System;
using Markdig;
using Microsoft.Maui.Controls;
using TyckTill.Services;

namespace TyckTill.ViewModels
{
    /// <summary>
    /// Shell sets PageType from the "pageType" query value when this page is navigated to.
    /// </summary>
    [QueryProperty(nameof(PageType), "pageType")]
    public class HelpPageViewModel : BaseViewModel
    {
        private readonly IMeapService _meapService;

        public HelpPageViewModel(IMeapService meapService)
            : base(TyckTill.Helpers.PageType.HelpPage_None)
        {
            _meapService = meapService;
            Title = "Hjälp";
        }

        private string pageType;
        public string PageType
        {
            get => pageType;
            set
            {
                // The value arrives URL-escaped, so "Main%20Form" becomes "Main Form"; a null
                // becomes an empty string. Every assignment starts a fresh load.
                SetProperty(ref pageType, Uri.UnescapeDataString(value ?? string.Empty));
                Init();
            }
        }

        private HtmlWebViewSource _content;

        public HtmlWebViewSource Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller, so the catch below is
        /// the only handling for a failed fetch or conversion.
        /// </summary>
        private async void Init()
        {
            try
            {
                // The spinner uses the .loader styles defined in WrapHtml and stays up while the
                // fetch runs.
                Content = new HtmlWebViewSource { Html = WrapHtml("<div class='loader-wrapper'><div class='loader'></div></div>") };

                var markdown = await _meapService.GetHelpContentAsync(PageType);
                // A null or whitespace answer is treated as a missing page rather than an error.
                if (string.IsNullOrWhiteSpace(markdown))
                {
                    Content = new HtmlWebViewSource { Html = WrapHtml("<H2>Hjälpsidan är otillgänglig</H2><p>Appen kommer just nu inte åt denna hjälpsida, försök igen senare.</p>") };
                    return;
                }

                // The converted markdown is not passed through WrapHtml, so it is shown without
                // those styles. Only a viewport tag is prepended.
                var initialContent = Markdown.ToHtml(markdown);
                // The viewport tag sizes the page to the device width and stops zooming beyond
                // scale 1.
                initialContent = initialContent.Insert(0, @"<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1' />");

                Content = new HtmlWebViewSource { Html = initialContent };
            }
            catch
            {
                // Catches every exception type, so connection failures and conversion errors alike
                // end in this message.
                Content = new HtmlWebViewSource { Html = WrapHtml("<H2>Hjälpsidan är otillgänglig</H2><p>Kontrollera din internetuppkoppling eller försök senare.</p>") };
            }
        }

        private static string WrapHtml(string innerHtml)
        {
            // In this verbatim interpolated string, the doubled braces emit single literal braces
            // for the CSS. innerHtml is inserted unchanged into the content wrapper, so it must
            // already be HTML.
            return $@"<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1' />
<html>
    <head>
        <meta charset='utf-8'>
            <link href='http://fonts.googleapis.com/css?family=Open+Sans' rel='stylesheet' type='text/css'>
                <style type='text/css'>
                    body {{
                    font-family: 'Open Sans', sans-serif;
                    background-color: #fff;
                    margin:0px;
                    padding: 0px;
                    }}
                    .align-baseline {{
                    vertical-align: middle;
                    }}
                    h1{{font-size: 1.5em; margin-bottom: 0.1em;}}
                    h2{{font-size: 1.1em; margin-bottom: 0.1em;}}
                    h3{{font-size: 1.0em; font-style:italic; margin-bottom: 0.1em;}}
                    p{{margin-top: 0.1em;}}
                    ul{{margin-top: 0.1em;}}
                    .content-wrapper {{ margin: 10px;}}
                    .footer-wrapper {{
                    margin:0px;
                    padding: 50px 0 0;
                    clear: both;
                    float: left;
                    width: 100%;
                    }}
                    #footer-title {{ margin-left: 10px; float: left; position: relative; width: auto; font-family: OpenSans; color: #0360a3; font-size: 30px; }}
                    #footer-logo {{ margin-left: 5px; margin-right: 0px; float: left; position: relative; top: -45px;}}
                    .loader {{
                      border: 16px solid #f3f3f3;
                      border-radius: 50%;
                      border-top: 16px solid #C40064;
                      width: 120px;
                      height: 120px;
                      text-align: center;
                      -webkit-animation: spin 2s linear infinite, fadeIn: 3s; /* Safari */
                      animation: spin 2s linear infinite, fadeIn 3s;
                      display:inline-block;
                    }}

                    @keyframes fadeIn {{
                      0% {{opacity:0;}}
                      100% {{opacity:1;}}
                    }}

                    @-webkit-keyframes fadeIn {{
                      0% {{opacity:0;}}
                      100% {{opacity:1;}}
                    }}

                    .loader-wrapper {{
                        padding-top: 50px;
                        text-align:center;
                    }}
                    /* Safari */
                    @-webkit-keyframes spin {{
                      0 % {{ -webkit-transform: rotate(0deg); }}
                      100% {{ -webkit-transform: rotate(360deg); }}
                    }}

                    @keyframes spin {{
                      0 % {{ transform: rotate(0deg); }}
                      100% {{ transform: rotate(360deg); }}
                    }}
                </style>
            </head>
            <body>
                <div class='content-wrapper'>
                    {innerHtml}
                </div>
                <!-- Footer -->
                <div class='footer-wrapper'>
                </div>
            </body>
        </html>";
        }
    }
}
