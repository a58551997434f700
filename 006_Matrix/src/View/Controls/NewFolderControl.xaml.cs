/*
 * Defines a small holder class whose one piece of state is a settable Color in C, with a
 * parameterless constructor that sets nothing.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Syncfusion.XForms.Buttons;
using System;
using System.ComponentModel.DataAnnotations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Exception = System.Exception;
using FFImageLoading;
using Syncfusion.Licensing;
using Newtonsoft.Json;
using Plugin.FilePicker;
using PCLStorage;
using DateTime = System.DateTime;


namespace Matrix.View.Controls
{
    public class DCC
    {
        public Color C { get; set; }

        public DCC()
        {

        }
    }
}
