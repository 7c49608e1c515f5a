namespace Dorlalix.P5.Adhoc.Kernel.Intf
{
  /// <summary>
  /// Data handed to a visualizer view, in the format the view asks for.
  /// </summary>
  public interface IData
  {
  }

  public enum DataFormat
  {
    DATA_FORMAT_TABLE,
    DATA_FORMAT_CUBE_ARRAY,
    DATA_FORMAT_XML,
  }
}
