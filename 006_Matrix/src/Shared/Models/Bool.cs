/*
 * Declares two small enums: a three-way gender, and whether a plugin instance is single or
 * multiple.
 */
using System;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

namespace Matrix.Shared.Models
{
    public enum Gender
    {
        Male,
        Female, 
        Other
    }

    public enum PluginIstanceType
    {
        Single,
        Multiple
    }
}
