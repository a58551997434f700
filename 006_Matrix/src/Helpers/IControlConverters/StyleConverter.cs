/*
 * Answers yes/no questions about a control's content type for bindings. The question is named by a
 * parameter that contains "Check". The type comes from a Content's ContentType or from a string
 * value. Almost all checks are case-sensitive substring tests. Two checks also compare for an
 * exact match against the NonSpecialIControlsList application resource. When the parameter is null
 * or has no "Check", the value passes through unchanged, and ConvertBack always returns its input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;


namespace Matrix.Helpers.IControlConverters
{
    public class StyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // Only parameters that contain "Check" give a bool. Any other parameter falls
                // through to the pass-through at the end.
                if (parameter.ToString().Contains("Check"))
                {
                    // A null value answers false for every check.
                    if (value == null)
                    {
                        return false;
                    }

                    // A value that is neither Content nor a string leaves the type empty, so every
                    // substring test below fails for it.
                    var contentType = string.Empty;
                    if (value is Content content)
                    {
                        contentType = content.ContentType;
                    }
                    else if (value is string strValue)
                    {
                        contentType = strValue;
                    }

                    // The resource is looked up and cast for every Check parameter, though only
                    // the special-appearance and can-execute-plugin checks use it.
                    var nonSpecialControlList = (List<string>)Application.Current.Resources["NonSpecialIControlsList"];

                    switch (parameter.ToString())
                    {
                        case "CheckStyle":
                            // True when the type contains any of "TextImage", "DPrediction",
                            // "DTextInput" or "PredictionCell".
                            if (!contentType.Contains("TextImage") && !contentType.Contains("DPrediction") && !contentType.Contains("DTextInput") && !contentType.Contains("PredictionCell"))
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }

                        case "CheckTextImage":

                            if (contentType.Contains("TextImage"))
                            {
                                return true;
                            }

                            break;

                        case "CheckBrowser":

                            // This substring also matches types such as "DBrowser".
                            if (contentType.Contains("Browser"))
                            {
                                return true;
                            }

                            break;

                        case "CheckCamera":

                            if (contentType.Contains("DCamera"))
                            {
                                return true;
                            }

                            break;

                        case "CheckClock":

                            if (contentType.Contains("DClock"))
                            {
                                return true;
                            }

                            break;

                        case "CheckContacts":

                            if (contentType.Contains("DContacts"))
                            {
                                return true;
                            }

                            break;

                        case "CheckDate":

                            if (contentType.Contains("DDate"))
                            {
                                return true;
                            }

                            break;

                        case "CheckDocs":

                            if (contentType.Contains("Docs"))
                            {
                                return true;
                            }

                            break;

                        case "CheckEmail":

                            // Also true for types such as "EmailReader", since any type that
                            // contains "Email" matches.
                            if (contentType.Contains("Email"))
                            {
                                return true;
                            }

                            break;

                        case "CheckMedia":

                            if (contentType.Contains("DMediaPlayer"))
                            {
                                return true;
                            }

                            break;

                        case "CheckMonitor":

                            if (contentType.Contains("DMonitor"))
                            {
                                return true;
                            }

                            break;

                        case "CheckPdf":

                            // Capitalised "DPdfReader": Contains is case-sensitive, so "dPdfReader"
                            // does not match here.
                            if (contentType.Contains("DPdfReader"))
                            {
                                return true;
                            }

                            break;

                        case "CheckDPrediction":

                            if (contentType.Contains("DPrediction"))
                            {
                                return true;
                            }

                            break;

                        case "CheckFacebook":

                            if (contentType.Contains("Facebook"))
                            {
                                return true;
                            }

                            break;

                        case "CheckTwitter":

                            if (contentType.Contains("Twitter"))
                            {
                                return true;
                            }

                            break;

                        case "CheckWhatsapp":

                            if (contentType.Contains("Whatsapp"))
                            {
                                return true;
                            }

                            break;

                        case "CheckYoutube":

                            if (contentType.Contains("YouTube"))
                            {
                                return true;
                            }

                            break;

                        case "CheckDSymbols":

                            if (contentType.Contains("DSymbols"))
                            {
                                return true;
                            }

                            break;

                        case "CheckPhotoSlide":

                            if (contentType.Contains("PhotoSlide"))
                            {
                                return true;
                            }

                            break;

                        case "CheckPredictionCell":

                            if (contentType.Contains("PredictionCell"))
                            {
                                return true;
                            }

                            break;

                        case "CheckPrediction":

                            // "Prediction" is a substring of both "DPrediction" and
                            // "PredictionCell", so this case is true for either of them, for
                            // example "X.PredictionCell".
                            if (contentType.Contains("Prediction"))
                            {
                                return true;
                            }

                            break;
                        case "CheckSpecialAppearance":

                            // A TextImage type is never special here, even when it is in the list.
                            // Otherwise the type needs an exact, whole-string match in the list,
                            // or must contain one of the four names below. For example,
                            // "X.DBrowser" gives true.
                            if (!contentType.Contains("TextImage"))
                            {
                                if (nonSpecialControlList.Any(element => element == contentType) || contentType.Contains("ContactEditor") || contentType.Contains("DBrowser") || contentType.Contains("EmailReader") || contentType.Contains("PdfReader"))
                                {
                                    return true;
                                }
                            }

                            break;

                        case "CheckSpecialConfiguration":

                            // True for types that contain "DBrowser", "PredictionCell" or
                            // "DSymbolArea".
                            if (contentType.Contains("DBrowser") || contentType.Contains("PredictionCell") || contentType.Contains("DSymbolArea"))
                            {
                                return true;
                            }

                            break;

                        case "CheckCanExecutePlugin":
                            // TextImage types qualify by substring, but every other type must
                            // equal a list entry exactly. So "X.DClock" qualifies only if the list
                            // holds "X.DClock" itself.
                            if (contentType.Contains("TextImage") || (nonSpecialControlList.Any(element => element == contentType)))
                            {
                                return true;
                            }

                            break;
                    }

                    // Reached when a case's test fails, or when the Check parameter matches no
                    // case.
                    return false;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
