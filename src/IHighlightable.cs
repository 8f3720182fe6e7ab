//interface class for highligh groups
public interface IHighlightable
{
    /// <summary>
    /// Implementers show a highlight here and clear it in Unhighlight.
    /// </summary>
    void Highlight();
    void Unhighlight();
}
