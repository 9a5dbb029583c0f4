namespace Albetia.App.Startup;

/// <summary>
/// Opens the published site's own pages, such as a variant's rules.
/// </summary>
/// <remarks>
/// The host supplies the navigation. Where none is wired in,
/// <see cref="Available"/> stays false.
/// </remarks>
public static class SiteLinks
{
    private static bool _opensInBrowser;

    /// <summary>Navigates to a path on the published site.</summary>
    public static Action<string>? Navigate { get; set; }

    /// <summary>True when a host is listening.</summary>
    public static bool Available => Navigate is not null;

    /// <summary>True when the host builds a real address for a path.</summary>
    public static bool OpensInBrowser => _opensInBrowser;

    /// <summary>A family's rules page on the published site.</summary>
    public static string RulesPath(string family) =>
        "/" + FamilyName(family).ToLowerInvariant().Replace("'", string.Empty).Replace(' ', '-') + "/";

    /// <summary>The family name behind a variant's title: "Alaska" for
    /// "Alaska (first version)", and the title itself otherwise.</summary>
    public static string FamilyName(string title)
    {
        // Only a space then parenthesis splits the title; a parenthesis with no space before it
        // stays part of the name.
        var parenthesis = title.IndexOf(" (", StringComparison.Ordinal);
        return parenthesis < 0 ? title : title[..parenthesis];
    }
}
