namespace Melmedex.Modeling.Core.Constants
{
  /// <summary>
  /// Event topics published by the Geometry extension.
  /// </summary>
  public static class EventTopics
  {
    public const string Geometry = "Geometry";
  }

  /// <summary>
  /// Event names published by the Geometry extension for the "Geometry" topic.
  /// </summary>
  public static class EventNames
  {
    /// <summary>
    /// The editing event names pair up, one at the start of an edit and one at its end, under the
    /// Geometry topic.
    /// </summary>
    public const string StartedEditing = "StartedEditing";
    public const string FinishedEditing = "FinishedEditing";
  }
}
