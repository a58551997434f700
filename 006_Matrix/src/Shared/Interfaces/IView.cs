namespace Matrix.Shared.Interfaces
{
  /// <summary>
  /// Gives the XAML designer a context object to show.
  /// </summary>
  public interface IView
  {
    //Desing to display everything on xaml editor
    object Context { get; set; }
  }
}
