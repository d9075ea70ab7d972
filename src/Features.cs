/*
 * Exposes feature flags as static boolean queries, each reading its state from
 * Melmedex.Utilities.Features.Current through one private helper. The static constructor runs
 * once, before the first query, and turns on "UI.Chrome" when the web UI flag is on, so that
 * dependent feature is set whenever any query here is first used.
 */
namespace Melmedex.Modeling.Core
{

    public static class Features
    {
        private const string ModelingWebUI = "Melmedex.Modeling.Wui";

        static Features()
        {
            if (IsModelingWebUIEnabled())
            {
                Melmedex.Utilities.Features.Current.Enable("UI.Chrome");
            }
        }

        public static bool IsInitializeOnStartupEnabled()
        {
            return IsFeatureEnabled("AIM.Modeling.InitializeOnStartup");
        }

        public static bool IsModelingWebUIEnabled()
        {
            return IsFeatureEnabled(ModelingWebUI);
        }

        public static bool IsModelingJournalingEnabled()
        {
            return IsFeatureEnabled("AIM.Modeling.Journaling");
        }

        public static bool IsModelingScriptingEnabled()
        {
            return IsFeatureEnabled("AIM.Modeling.Scripting");
        }

        public static bool IsModelingBeamSupportEnabled()
        {
            return IsFeatureEnabled("AIM.BeamGeometry");
        }

        public static bool IsModelingFacetToolsEnabled()
        {
            return IsFeatureEnabled("AIM.Modeling.FacetTools");
        }

        public static bool IsModelingBeamMeshingEnabled()
        {
            return IsFeatureEnabled("AIM.MeshModeling.BeamMeshing");
        }

        private static bool IsFeatureEnabled(string featureName)
        {
            // Nothing is cached here, so every query asks the shared feature store again.
            return Melmedex.Utilities.Features.Current.GetFeatureState(featureName).IsEnabled;
        }
    }
}
