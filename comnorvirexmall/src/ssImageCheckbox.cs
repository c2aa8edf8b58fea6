/*
 * Switches between a checked and an unchecked look when its stacked label and image are tapped.
 * The current image resource name is kept in the control's own ResourceDictionary under
 * "ImageName", and that string is the only record of the state.
 */
using System;
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public class ssImageCheckbox : ContentView
    {
        Label lblText = new Label { Text = "This is UnChecked" };
        Image image = new Image();

        public ssImageCheckbox()
        {
            // A fresh dictionary replaces any existing resources, so "ImageName" can be added
            // without a duplicate key.
            this.Resources = new ResourceDictionary();
            this.Resources.Add("ImageName", "com.norvirex.mall.Images.checkbox_normal.png");
            image.Source = ImageSource.FromResource(this.Resources["ImageName"].ToString());

            var panel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                        {
                            lblText,
                            image
                        }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnScreenTapped;
            panel.GestureRecognizers.Add(tapGestureRecognizer);

            this.Content = panel;
        }

        /// <summary>
        /// The state is read by comparing the stored name with the unchecked image; any other value
        /// counts as checked and flips back to unchecked. The entry and the image source change
        /// together, so the next tap sees the new state.
        /// </summary>
        public void OnScreenTapped(object sender, EventArgs args)
        {
            // Handle the screen tap.
            if (this.Resources["ImageName"].ToString() == "com.norvirex.mall.Images.checkbox_normal.png")
            {
                this.Resources["ImageName"] = "com.norvirex.mall.Images.checkbox_pressed.png";
                image.Source = ImageSource.FromResource("com.norvirex.mall.Images.checkbox_pressed.png");
                lblText.Text = "This is Checked";
            }
            else
            {
                this.Resources["ImageName"] = "com.norvirex.mall.Images.checkbox_normal.png";
                image.Source = ImageSource.FromResource("com.norvirex.mall.Images.checkbox_normal.png");
                lblText.Text = "This is UnChecked";
            }

        }
    }
}
