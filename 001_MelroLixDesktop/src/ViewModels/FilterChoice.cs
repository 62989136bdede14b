namespace MelroLix.Desktop.ViewModels;

// What a cashier can choose to filter orders by: the key sent to the
// server and the label shown.
public record FilterChoice(string Key, string Label)
{
    /// <summary>
    /// Controls that display the object through ToString show the label, not the key.
    /// </summary>
    public override string ToString() => Label;
}
