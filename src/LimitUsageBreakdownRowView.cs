using System.Globalization;

namespace ZendaTec;

/// <summary>
/// One plan or organisation row of the quota breakdown. The lines start from the counts given and
/// the window may replace them with its own wording.
/// </summary>
public sealed class LimitUsageBreakdownRowView
{
    public LimitUsageBreakdownRowView(string name, string subtitle, int monitorsUsed, int monitorsMax, int agentsUsed, int agentsMax, int usersUsed, int childOrgsUsed)
    {
        Name = name;
        Subtitle = subtitle;
        QuotaMonitorLine = string.Format(CultureInfo.CurrentCulture, "{0} / {1}", monitorsUsed, monitorsMax);
        QuotaAgentLine = string.Format(CultureInfo.CurrentCulture, "{0} / {1}", agentsUsed, agentsMax);
        QuotaBadge = string.Empty;
        QuotaExtra = L.F("Quota_UsersChildren", usersUsed, childOrgsUsed);
    }

    public string Name { get; }

    public string Subtitle { get; }

    public string QuotaMonitorLine { get; set; }

    public string QuotaAgentLine { get; set; }

    public string QuotaBadge { get; set; }

    public string QuotaExtra { get; set; }
}
