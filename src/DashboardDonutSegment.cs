namespace ZendaTec;

/// <summary>
/// One slice of a dashboard donut: its label, count and hex colour.
/// </summary>
public sealed record DashboardDonutSegment(string Label, int Value, string Colour);
