// Stand-in for the ConfigurationManagerAttributes class plug-ins copy in: marks a setting admin-only.
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}
