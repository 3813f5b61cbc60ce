/// <summary>
/// Service wrapper that exposes an IDataStorageManager.
/// </summary>
public class DataStorageService : IWService<DataStorageService, IDataStorageManager>
{
}
