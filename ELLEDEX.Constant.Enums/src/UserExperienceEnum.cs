namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Rating given in the exit feedback window; UserExperienceEnumString gives its label.
    /// </summary>
    public enum UserExperienceEnum {
        Good,
        Bad
    }
}
