namespace MegApp2017
{
    /// <summary>Transaction helper; ReportCAD only keeps an instance of it.</summary>
    public class MegTrans
    {
    }
}
