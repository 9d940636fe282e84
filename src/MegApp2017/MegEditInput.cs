namespace MegApp2017
{
    /// <summary>Editor input helper; ReportCAD only keeps an instance of it.</summary>
    public class MegEditInput
    {
    }
}
