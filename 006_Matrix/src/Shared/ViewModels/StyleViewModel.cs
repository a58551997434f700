/*
 * Manages cell styles. Add starts from the Default template, names the new style after the current
 * cell container, and seeds its look from the current TextImage panel values, or from fixed
 * defaults when the panel has none. Each property edit on a style is captured by name and value in
 * PropertyAndValueChanged and announced through MessagingCenter, so listeners can apply it.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;
using Style = Matrix.Shared.Models.Style;

namespace Matrix.Shared.ViewModels
{
    public class StyleViewModel : ViewModelBase<Style>
    {
        #region FIELDS
        Dictionary<string, object> _propertyAndValueChanged;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Holds only the latest single change, because each edit replaces it with a new one-entry
        /// dictionary.
        /// </summary>
        public Dictionary<string, object> PropertyAndValueChanged
        {
            get { return _propertyAndValueChanged; }
            set
            {
                if (_propertyAndValueChanged == value) { return; }
                var oldValue = _propertyAndValueChanged;
                _propertyAndValueChanged = value;
                OnPropertyChanged(oldValue);
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Starts with an empty include set rather than none.
        /// </summary>
        public StyleViewModel()
        : base(Includes: new Includes<Style>())
        {
        }

        public StyleViewModel(
            Expression<Func<Style, bool>> query = null,
            Includes<Style> Includes = null,
            bool NoSetCurrent = false)
                : base(Query: query, Includes: Includes, NoSetCurrent: NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of another style view model.
        /// </summary>
        public StyleViewModel(StyleViewModel viewmodel)
                : base(viewmodel.Query, viewmodel.Includes, viewmodel.NoSetCurrent)
        {
        }

        public override Style Add(object item = null)
        {
            var newItem = this.CloneEntity(Default);

            // Reads the current cell container through the app-wide structure view model's grid
            // list, so that chain and its Current must be set.
            newItem.Name = $"Style_{AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current.Name}";

            var style = base.Add(newItem);
            // The very first style is renamed "Default". Otherwise the Default template gets the
            // next number, so with 3 styles it becomes "4".
            if (Items?.Count == 1)
            {
                style.Name = "Default";
            }
            else
            {
                Default.Name = (Items.Count + 1).ToString();
            }


            // Valore ottenuto da textImage della tabBar (LeftPanelViewModel)
            // per inizializzare i nuovi stili alle impostazioni correnti in TextImage
            var textImageSource = DependencyService.Get<LeftPanelViewModel>()?.TextImageViewModel?.CurrentValue;

            // With no TextImage panel, or no current value in it, fixed defaults apply: rectangle
            // shape, no gradient, radius 5, thickness 2, text size 20 placed at the bottom, and
            // image filling 100.
            if (textImageSource == null)
            {
                style.SelectedShape = Style.Shape.Rectangle;
                style.SelectedGradient = "None";
                style.SecondaryGradientColor = "#FFFFFFFF";
                style.BackgroundColor = "#FFFFFFFF";
                style.BorderColor = "#FFFFFFFF";
                style.BorderRadius = 5;
                style.BorderThickness = 2;
                style.ContentTextColor = "#FF000000";
                style.SelectedTextPosition = TextPositionEnum.Bottom;
                style.TextOverImage = false;
                style.TextSize = 20;
                style.FontFamily = "Arial";
                style.ContentTextAttributes = FontAttributes.None;
                style.ContentTextDecorations = TextDecorations.None;
                style.IsTextBold = false;
                style.IsTextItalic = false;
                style.IsTextStrikethrough = false;
                style.IsTextUnderline = false;
                style.ImageAspect = Aspect.AspectFit;
                style.ImageFilling = 100;
                style.IsBlocked = false;
            }
            else
            {
                style.SelectedShape = textImageSource.SelectedShape;
                style.SelectedGradient = textImageSource.SelectedGradient;
                style.SecondaryGradientColor = textImageSource.SecondaryGradientColor;
                style.BackgroundColor = textImageSource.BackgroundColor;
                style.BorderColor = textImageSource.BorderColor;
                style.BorderRadius = textImageSource.BorderRadius;
                style.BorderThickness = textImageSource.BorderThickness;
                style.ContentTextColor = textImageSource.ContentTextColor;
                style.SelectedTextPosition = textImageSource.SelectedTextPosition;
                style.TextOverImage = textImageSource.TextOverImage;
                // Text size comes from the panel's percentage value, not from the fixed default of
                // 20.
                style.TextSize = textImageSource.TextSizePercentage;
                style.FontFamily = textImageSource.FontFamily;
                style.ContentTextAttributes = textImageSource.ContentTextAttributes;
                style.ContentTextDecorations = textImageSource.ContentTextDecorations;
                style.IsTextBold = textImageSource.IsTextBold;
                style.IsTextItalic = textImageSource.IsTextItalic;
                style.IsTextStrikethrough = textImageSource.IsTextStrikethrough;
                style.IsTextUnderline = textImageSource.IsTextUnderline;
                style.ImageAspect = textImageSource.ImageAspect;
                style.ImageFilling = textImageSource.ImageFilling;
                style.IsBlocked = textImageSource.IsBlocked;
            }

            return style;
        }

        /// <summary>
        /// Records and broadcasts every style property change except the AddItem notice.
        /// </summary>
        public override void OnItemPropertyChange(Style entity, string propertyName)
        {
            base.OnItemPropertyChange(entity, propertyName);

            if (propertyName != "AddItem")
            {
                // propertyName must name a public property of the entity's runtime type, because
                // its value is read by reflection.
                PropertyInfo prop = entity.GetType().GetProperty(propertyName);
                PropertyAndValueChanged = new Dictionary<string, object>();
                PropertyAndValueChanged.Add(propertyName, prop.GetValue(entity));

                // The message carries no payload, so receivers read PropertyAndValueChanged from
                // the sender.
                MessagingCenter.Send(this, "ContentPropertiesChanged");
            }
        }

        public override void OnCurrentChange(Style oldValue, Style newValue)
        {
            base.OnCurrentChange(oldValue, newValue);

            // Set after the base handler: with 2 styles the template name becomes "Stile 3".
            Default.Name = $"Stile {Items?.Count + 1}";
        }
        #endregion
    }
}
