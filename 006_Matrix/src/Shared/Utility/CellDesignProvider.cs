/*
 * Stores a cell's styling settings (shape, background and gradient colors, border, text style and
 * position, image aspect and filling, and a blocked flag), each starting from a field default.
 * Every setter goes through SetProperty. SetProperty stores a new value only when it differs from
 * the current one, then raises PropertyChanged with the property name and the old and new values.
 * Assigning a property its current value raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Matrix.Shared.Enums;
using static Matrix.Shared.Models.Style;
using Xamarin.Forms;
using Matrix.Shared.Models;

namespace Matrix.Shared.Utility;

public class CellDesignProvider
{
	private Shape selectedShape = Shape.Rectangle;

	private string backgroundColor = "#FFFFFFFF";

	private GradientType gradient;

	/// <summary>
	/// Unlike the other color fields, this one has no initializer, so it starts as null until it is
	/// set.
	/// </summary>
	private string primaryGradientColor;

	private string secondaryGradientColor = "#FFFFFFFF";

	private string borderColor = "#00FFFFFF";

	private int borderThickness = 2;

	private int borderRadius = 5;

	private string textColor = "#FF000000";

	private double textSize = 24.0;

	private string fontFamily = "Arial";

	private bool isTextBold;

	private bool isTextItalic;

	private bool isTextUnderline;

	private bool isTextStrikethrough;

	private TextPositionEnum selectedTextPosition = TextPositionEnum.Bottom;

	private bool textOverImage;

	private Aspect imageAspect;

	private double imageFilling = 100.0;

	private bool isBlocked;

	public Shape SelectedShape
	{
		get
		{
			return selectedShape;
		}
		set
		{
			SetProperty(ref selectedShape, value, "SelectedShape");
		}
	}

	public string BackgroundColor
	{
		get
		{
			return backgroundColor;
		}
		set
		{
			SetProperty(ref backgroundColor, value, "BackgroundColor");
		}
	}

	public GradientType Gradient
	{
		get
		{
			return gradient;
		}
		set
		{
			SetProperty(ref gradient, value, "Gradient");
		}
	}

	public string PrimaryGradientColor
	{
		get
		{
			return primaryGradientColor;
		}
		set
		{
			SetProperty(ref primaryGradientColor, value, "PrimaryGradientColor");
		}
	}

	public string SecondaryGradientColor
	{
		get
		{
			return secondaryGradientColor;
		}
		set
		{
			SetProperty(ref secondaryGradientColor, value, "SecondaryGradientColor");
		}
	}

	public string BorderColor
	{
		get
		{
			return borderColor;
		}
		set
		{
			SetProperty(ref borderColor, value, "BorderColor");
		}
	}

	public int BorderThickness
	{
		get
		{
			return borderThickness;
		}
		set
		{
			SetProperty(ref borderThickness, value, "BorderThickness");
		}
	}

	public int BorderRadius
	{
		get
		{
			return borderRadius;
		}
		set
		{
			SetProperty(ref borderRadius, value, "BorderRadius");
		}
	}

	public string TextColor
	{
		get
		{
			return textColor;
		}
		set
		{
			SetProperty(ref textColor, value, "TextColor");
		}
	}

	public double TextSize
	{
		get
		{
			return textSize;
		}
		set
		{
			SetProperty(ref textSize, value, "TextSize");
		}
	}

	public string FontFamily
	{
		get
		{
			return fontFamily;
		}
		set
		{
			SetProperty(ref fontFamily, value, "FontFamily");
		}
	}

	public bool IsTextBold
	{
		get
		{
			return isTextBold;
		}
		set
		{
			SetProperty(ref isTextBold, value, "IsTextBold");
		}
	}

	public bool IsTextItalic
	{
		get
		{
			return isTextItalic;
		}
		set
		{
			SetProperty(ref isTextItalic, value, "IsTextItalic");
		}
	}

	public bool IsTextUnderline
	{
		get
		{
			return isTextUnderline;
		}
		set
		{
			SetProperty(ref isTextUnderline, value, "IsTextUnderline");
		}
	}

	public bool IsTextStrikethrough
	{
		get
		{
			return isTextStrikethrough;
		}
		set
		{
			SetProperty(ref isTextStrikethrough, value, "IsTextStrikethrough");
		}
	}

	public TextPositionEnum SelectedTextPosition
	{
		get
		{
			return selectedTextPosition;
		}
		set
		{
			SetProperty(ref selectedTextPosition, value, "SelectedTextPosition");
		}
	}

	public bool TextOverImage
	{
		get
		{
			return textOverImage;
		}
		set
		{
			SetProperty(ref textOverImage, value, "TextOverImage");
		}
	}

	public Aspect ImageAspect
	{
		get
		{
			return imageAspect;
		}
		set
		{
			SetProperty(ref imageAspect, value, "ImageAspect");
		}
	}

	public double ImageFilling
	{
		get
		{
			return imageFilling;
		}
		set
		{
			SetProperty(ref imageFilling, value, "ImageFilling");
		}
	}

	public bool IsBlocked
	{
		get
		{
			return isBlocked;
		}
		set
		{
			SetProperty(ref isBlocked, value, "IsBlocked");
		}
	}

	/// <summary>
	/// Uses a custom handler type so subscribers receive the previous value as well as the new one,
	/// not just the property name.
	/// </summary>
	public event CustomPropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Setters here pass the name explicitly, so CallerMemberName fills it only when a caller
	/// leaves it out. Equality uses the default comparer, which compares strings by exact
	/// characters: setting "#ffffffff" over "#FFFFFFFF" counts as a change and fires the event. The
	/// return value tells callers whether a change happened.
	/// </summary>
	protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
	{
		if (EqualityComparer<T>.Default.Equals(backingStore, value))
		{
			return false;
		}
		// Saves the old value before overwriting it, because after the next line the field already
		// holds the new value.
		T oldValue = backingStore;
		backingStore = value;
		// The optional callback runs after the store and before the event, so it already sees the
		// new value. None of the setters above pass one.
		onChanged?.Invoke();
		OnPropertyChanged(propertyName, oldValue, value);
		return true;
	}

	/// <summary>
	/// Value-type old and new values arrive here boxed as objects. With no subscribers, the
	/// null-conditional call makes this a no-op.
	/// </summary>
	protected void OnPropertyChanged(string propertyName = "", object oldValue = null, object newalue = null)
	{
		this.PropertyChanged?.Invoke(this, new CustomPropertyChangedEventArgs(propertyName, oldValue, newalue));
	}
}
