using System.Collections.Generic;

/// <summary>
/// A record that is stored as a dictionary of values.
/// </summary>
public interface IDataStorageSerializable
{
    IDictionary<string, object> Serialize();

    void Deserialize(IDictionary<string, object> sourceObject);
}
