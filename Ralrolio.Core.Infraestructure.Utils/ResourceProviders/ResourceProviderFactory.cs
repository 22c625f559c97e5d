using System.Resources;

namespace Ralrolio.Core.Infraestructure.Utils.ResourceProviders
{
    /// <summary>
    /// Translates label keys through the Labels resource file.
    /// </summary>
    public static class ResourceProviderFactory
    {
        private static readonly ResourceManager labels = new ResourceManager("Ralrolio.Core.Infraestructure.Utils.Resources.Labels", typeof(ResourceProviderFactory).Assembly);

        public static string TranslateLabel(string key)
        {
            return labels.GetString(key);
        }
    }
}
