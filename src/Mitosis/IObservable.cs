namespace Mitosis
{
    // IObservable
    //
    // Marks a value that raises a change event (ObservableValue).
    //
    public interface IObservable
    {
    }
}
