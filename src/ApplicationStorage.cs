/// <summary>
/// The game names the storage both as ApplicationStorage and as SollaRio.ApplicationStorage;
/// this reaches the same static members under the short name.
/// </summary>
public class ApplicationStorage : SollaRio.ApplicationStorage
{
}
