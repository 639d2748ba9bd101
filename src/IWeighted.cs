/// <summary>
/// Contract for any item that reports an integer weight.
/// </summary>
public interface IWeighted
{
	int GetWeight();
}
