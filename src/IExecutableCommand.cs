/// <summary>
/// A command sent through the synced input stream and run on every peer.
/// </summary>
public interface IExecutableCommand
{
	bool InitializeCommand();
	bool ExecuteCommand();
}

/// <summary>
/// A command that plays a card; the AI reads the card to weigh its reaction.
/// </summary>
public interface IApplyCardCommand
{
	Card GetAppliedCard();
}
