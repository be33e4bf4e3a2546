/*
 * Implements a bottom drawer that slides up over a main view, with a backdrop that fades in behind
 * it. The stops are kept as positive upward offsets: closed at zero, a half stop and a full stop.
 * OnSizeAllocated derives them from the screen height, and they are applied to the drawer as
 * negative TranslationY. Drawer_PanUpdated moves the drawer with the finger while a pan runs. When
 * the pan completes it calls OpenDrawer or CloseDrawer, which snap to the nearest allowed stop
 * using the TranslationY sampled at that moment. Backdrop taps close the drawer, and every method
 * routes exceptions to the shared exception handler instead of letting them reach the caller.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalteTo.Mobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomDrawerView : ContentView
    {
        private View _mainContent;
        private View _drawerContent;
        /// <summary>
        /// Upward offsets of the three stops; the drawer rests at the negative of one of them.
        /// </summary>
        private double yHalfPosition, yFullPosition, yZeroPosition;
        /// <summary>
        /// Holds a MainDrawerPosition value cast to int; currentPositionY holds the matching
        /// offset, and the two change together.
        /// </summary>
        private int currentPosition;
        private double currentPositionY;
        /// <summary>
        /// Pan direction flags and the flag that a drag has passed the 5-unit threshold; all three
        /// are cleared when a pan completes.
        /// </summary>
        private bool up, down, isTurnY;
        /// <summary>
        /// valueY is the TotalY of the last completed pan and is the reference for direction in the
        /// next pan; y is the drawer TranslationY sampled at completion and picks the nearest stop.
        /// </summary>
        private double valueY, y;
        private int screenHeight, screenWidth;
        public View MainContent
        {
            get => _mainContent;
            set
            {
                _mainContent = value;
                // Clearing first keeps exactly one child in the main container.
                main.Children.Clear();
                main.Children.Add(value);
            }
        }
        public View DrawerContent
        {
            get => _drawerContent;
            set
            {
                _drawerContent = value;
                drawerContentView.Content = value;
            }
        }
        public bool IsHalfStepEnabled { get; set; }
        public CustomDrawerView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                var density = mainDisplayInfo.Density;
                // Dividing by density converts pixels to the device-independent units that
                // TranslateTo uses.
                this.screenHeight = (int)(mainDisplayInfo.Height / density);
                this.screenWidth = (int)(mainDisplayInfo.Width / density);

                // Integer division on the height; for example a 1600-pixel screen at density 2
                // gives 800 units, a half stop of 340 and a full stop of 610.
                yHalfPosition = (this.screenHeight / 2) - 60;
                yFullPosition = (this.screenHeight) - 190;
                if (Device.RuntimePlatform == "iOS")
                {
                    yFullPosition = (this.screenHeight) - 190 ;
                }       
                yZeroPosition = 0;

                // Every size allocation resets the drawer to closed, with the backdrop hidden and
                // letting touches through.
                currentPosition = (int)MainDrawerPosition.AtZero;              
                currentPositionY = yZeroPosition;

                backdrop.InputTransparent = true;
                backdrop.FadeTo(0);
                drawer.TranslateTo(drawer.X, -yZeroPosition);
            }
            catch (Exception ex)
            {
                Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
        private void Backdrop_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Taps while closed do nothing; otherwise CloseDrawer works from the y stored by
                // the last completed pan, and with y still 0 the closed stop is nearest, so the
                // drawer closes fully.
                if (currentPosition != (int)MainDrawerPosition.AtZero)
                {
                    CloseDrawer();
                }
            }
            catch (Exception ex)
            {
                Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
        private void Drawer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            try
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Running:
                        // A drag counts only after it has moved at least 5 units; && binds tighter
                        // than ||, so the second test is TotalY <= -5 while the flag is still
                        // clear.
                        if (e.TotalY >= 5 || e.TotalY <= -5 && !isTurnY)
                        {
                            isTurnY = true;
                        }

                        if (isTurnY == true)
                        {
                            // Direction is judged against the TotalY of the previous completed
                            // pan, not against zero; when the two are equal both flags are set and
                            // the up branch wins below.
                            if (e.TotalY <= valueY)
                            {
                                up = true;
                            }

                            if (e.TotalY >= valueY)
                            {
                                down = true;
                            }
                        }

                        // Dragging up gives a negative TotalY, so the new offset is
                        // currentPositionY minus TotalY; from 0 with TotalY -100 the drawer moves
                        // to -100, and with the full stop at 610 an offset of 700 is clamped to
                        // -610. Android animates each step over 250 ms, other platforms over 20
                        // ms.
                        if (up)
                        {
                            if (Device.RuntimePlatform == "Android")
                            {
                                if (yFullPosition < currentPositionY + (-1 * e.TotalY))
                                {
                                    drawer.TranslateTo(drawer.X, -yFullPosition, 250);
                                }
                                else
                                {
                                    drawer.TranslateTo(drawer.X, (-1 * (currentPositionY + (-1 * e.TotalY))), 250);
                                }
                            }
                            else
                            {

                                if (yFullPosition < currentPositionY + (-1 * e.TotalY))
                                {
                                    drawer.TranslateTo(drawer.X, -yFullPosition, 20);
                                }
                                else
                                {
                                    drawer.TranslateTo(drawer.X, (-1 * (currentPositionY + (-1 * e.TotalY))), 20);
                                }
                            }
                        }
                        else if (down)
                        {
                            // Dragging down, the offset shrinks by TotalY and is clamped at the
                            // closed stop; from 610 with TotalY 50 the drawer moves to -560, and
                            // with TotalY 700 it stops at 0.
                            if (Device.RuntimePlatform == "Android")
                            {
                                if (yZeroPosition > currentPositionY - e.TotalY)
                                {
                                    drawer.TranslateTo(drawer.X, -yZeroPosition, 250);
                                }
                                else
                                {                                
                                    drawer.TranslateTo(drawer.X, (-(currentPositionY - e.TotalY)), 250);
                                }
                            }
                            else
                            {
                                if (yZeroPosition > currentPositionY - e.TotalY)
                                {
                                    drawer.TranslateTo(drawer.X, -yZeroPosition, 20);
                                }
                                else
                                {                                
                                    drawer.TranslateTo(drawer.X, (-(currentPositionY - e.TotalY)), 20);
                                }
                            }
                        }


                        break;
                    case GestureStatus.Completed:
                        valueY = e.TotalY;    
                        // Sampled before the snap so OpenDrawer and CloseDrawer measure where the
                        // drag left the drawer.
                        y = drawer.TranslationY;

                        // If both flags are set, OpenDrawer runs first and CloseDrawer then acts
                        // on the position it just set.
                        if (up)
                        {
                            OpenDrawer();
                        }

                        if (down)
                        {
                            CloseDrawer();
                        }

                        y = drawer.TranslationY;
                        // Clearing the flags makes the next pan decide its direction afresh.
                        up = false;
                        down = false;
                        isTurnY = false;

                        break;
                }
            }
            catch (Exception ex)
            {
                Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Directly switches the drawer from closed towards the open position
        /// </summary>
        public void OpenDrawer()
        {
            try
            {
                if (currentPosition == (int)MainDrawerPosition.AtZero)
                {
                    backdrop.FadeTo(1);
                    // y is a negative TranslationY, so negating it gives the upward offset; with
                    // stops at 340 and 610 and an offset of 300, the distances are 40 and 310, so
                    // the drawer stops at half when half steps are enabled.
                    var yTranslater = -1 * y;
                    var halfPosition = Math.Abs(yTranslater - yHalfPosition);
                    var fullPosition = Math.Abs(yTranslater - yFullPosition);


                    if (IsHalfStepEnabled && halfPosition < fullPosition)
                    {
                        drawer.TranslateTo(drawer.X, -yHalfPosition);
                        currentPosition = (int)MainDrawerPosition.AtHalf;
                        currentPositionY = yHalfPosition;
                    }
                    else
                    {
                        drawer.TranslateTo(drawer.X, -yFullPosition);
                        currentPosition = (int)MainDrawerPosition.AtFull;
                        currentPositionY = yFullPosition;
                    }

                }
                else if (currentPosition == (int)MainDrawerPosition.AtHalf)
                {
                    // From half, opening goes straight to full; from full nothing moves.
                    drawer.TranslateTo(drawer.X, -yFullPosition);
                    currentPosition = (int)MainDrawerPosition.AtFull;
                    currentPositionY = yFullPosition;
                }

                // Once open, the backdrop takes touches so Backdrop_Tapped can close the drawer;
                // this line also runs when the drawer is already at full.
                backdrop.InputTransparent = false;
            }
            catch (Exception ex)
            {
                Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Directly switch the drawer from top to closed
        /// </summary>
        public void CloseDrawer()
        {
            try
            {
                if (currentPosition == (int)MainDrawerPosition.AtFull)
                {
                    // Distances from the sampled offset to the half and closed stops; with an
                    // offset of 400 they are 60 and 400, so with half steps enabled the drawer
                    // settles at half.
                    var yTranslater = -1 * y;
                    var halfPosition = Math.Abs(yTranslater - yHalfPosition);
                    var fullPosition = Math.Abs(yTranslater - yZeroPosition);

                    if (IsHalfStepEnabled && halfPosition < fullPosition)
                    {
                        drawer.TranslateTo(drawer.X, -yHalfPosition);
                        currentPosition = (int)MainDrawerPosition.AtHalf;
                        currentPositionY = yHalfPosition;
                    }
                    else
                    {
                        backdrop.FadeTo(0);
                        drawer.TranslateTo(drawer.X, -yZeroPosition);
                        currentPosition = (int)MainDrawerPosition.AtZero;
                        currentPositionY = yZeroPosition;
                    }
                }
                else if (currentPosition == (int)MainDrawerPosition.AtHalf)
                {
                    // From half, closing goes fully closed and fades the backdrop out.
                    backdrop.FadeTo(0);
                    drawer.TranslateTo(drawer.X, -yZeroPosition);
                    currentPosition = (int)MainDrawerPosition.AtZero;
                    currentPositionY = yZeroPosition;
                }

                // Positions above AtZero in the enum's numeric order keep the backdrop catching
                // taps; otherwise it lets touches through to the main content.
                if (currentPosition > (int)MainDrawerPosition.AtZero)
                {
                    backdrop.InputTransparent = false;
                }
                else
                {
                    backdrop.InputTransparent = true;
                }
            }
            catch (Exception ex)
            {
                Core.Exceptions.ExceptionHandler.HandleException(ex);
            }
        }
    }
}
