/*
 * Enumerates override choices: update or skip, once or for all, plus Undefined.
 */
namespace InstallerCommons {
    public enum OverrideActions {
        Update,
        Skip,
        UpdateAll,
        SkipAll,
        Undefined
    }
}
