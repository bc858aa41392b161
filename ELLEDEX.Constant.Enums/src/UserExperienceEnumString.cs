namespace ELLEDEX.Constant.Enums {
    public class UserExperienceEnumString {

        /// <summary>
        /// The rating as the exit-feedback report writes it: the labels of the window's two buttons.
        /// </summary>
        public static string ToString(UserExperienceEnum experience) {
            return experience == UserExperienceEnum.Good ? "好" : "差";
        }

    }
}
