using System.ComponentModel;

namespace Matrix.View.Controls
{
    /// <summary>
    /// Animations shown while a selection is in progress; the Description text matches each
    /// summary.
    /// </summary>
    public enum Animations
    {
        /// <summary>
        /// Shows no animation.
        /// </summary>
        [Description("Shows no animation.")]
        None,

        /// <summary>
        /// Shows the animation of an empty circle completion. Only the circle stroke is filled.
        /// </summary>
        [Description("Shows the animation of an empty circle completion. Only the circle stroke is filled.")]
        CircleCompletion,

        /// <summary>
        /// Shows the animation of a filled circle completion.
        /// </summary>
        [Description("Shows the animation of a filled circle completion.")]
        CakeCompletion,

        /// <summary>
        /// Shows the animation of a filled point magnification.
        /// </summary>
        [Description("Shows the animation of a filled point magnification.")]
        PointMagnification,

        /// <summary>
        /// Shows the animation of a filled point reduction.
        /// </summary>
        [Description("Shows the animation of a filled point reduction.")]
        PointReduction
    }
}
