namespace Torlara.Utils
{
  /// <summary>
  /// Type Safety for JSON object attribute type.
  /// Also, if error, typing it this way is easier to debug with, than with a literal.
  /// </summary>
  internal enum AttrEnum { None, AttrObject = 0, AttrItem, AttrArray }

  /// <summary>
  /// Just a safe way to strong type a JSON value as to what it is supposed to be instead of relying on simple string inspection. 
  /// Not much use as JSON objects are created from a list of string and there is no type information naturally, but this is safe inside the code
  /// Class/Object/Array are the strong typing that wraps collections. Accessing individual values can be done by their type. Arrays are generally collection of Classes/Object
  /// </summary>
  internal enum JSONValueType
  {
    /// <summary>
    /// The declared order gives String 0 through Null 5, so inserting a member shifts every later
    /// number.
    /// </summary>
    String,
    Number,
    Object,
    Array,
    Boolean,
    Null
  }
}
