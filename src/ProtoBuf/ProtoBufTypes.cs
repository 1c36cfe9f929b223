/*
 * Declares protobuf-net enums for integer encodings, implicit field selection, length prefix
 * styles and time span scales, plus the extension contracts.
 */
using System.IO;

namespace ProtoBuf {
  public enum DataFormat {
    Default,
    ZigZag,
    TwosComplement,
    FixedSize,
    Group
  }

  public interface IExtensible {
    IExtension GetExtensionObject(bool createIfMissing);
  }

  public interface IExtension {
    Stream BeginAppend();
    void EndAppend(Stream stream, bool commit);
    Stream BeginQuery();
    void EndQuery(Stream stream);
    int GetLength();
  }

  public enum ImplicitFields {
    None,
    AllPublic,
    AllFields
  }

  public enum PrefixStyle {
    None,
    Base128,
    Fixed32,
    Fixed32BigEndian
  }

  /// <summary>
  /// Units 0 to 5 run consecutively, and MinMax jumps to 15.
  /// </summary>
  internal enum TimeSpanScale {
    Days = 0,
    Hours = 1,
    Minutes = 2,
    Seconds = 3,
    Milliseconds = 4,
    Ticks = 5,
    MinMax = 15
  }
}
