/*
 * Declares a word with a usage count and five image paths; its timestamp is a DateTime, unlike the
 * string timestamp of ISymbol.
 */
using System;

namespace Matrix.Shared.Interfaces;

public interface ISymbolItem
{
    string ImagePath { get; set; }
    string ImagePath2 { get; set; }
    string ImagePath3 { get; set; }
    string ImagePath4 { get; set; }
    string ImagePath5 { get; set; }
    DateTime TimeStamp { get; set; }
    int UseStats { get; set; }
    string Word { get; set; }
}
