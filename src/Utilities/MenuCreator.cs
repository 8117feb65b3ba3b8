/*
 * Builds a two-list slide-out menu from a list of CategoryItem objects and handles its taps.
 * CreateMenu renders the delivery list and, on the way, moves the children of the category whose
 * upper-cased caption equals Constants.DineIn into a separate dine-in list. Both lists sit in the
 * same grid cell, and ShowDeliveryMenu and ShowDineInMenu switch between them by visibility.
 * Tapping a row with children expands it by appending child views to that row's StackLayout, and
 * tapping it again collapses it. Tapping a leaf at any level slides the menu page off to the left
 * and passes the item's action name to the page's web view.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using PelteTo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteTo.Utilities
{
    public class MenuCreator
    {

        /// <summary>
        /// One recognizer instance of each kind is attached to every row of its level, so handlers
        /// tell rows apart only through sender and its BindingContext.
        /// </summary>
        TapGestureRecognizer tapGestureForMenu;
        PanGestureRecognizer panGestureForCategory;
        TapGestureRecognizer tapGestureForSubMenu;
        TapGestureRecognizer tapGestureForCategory;
        TapGestureRecognizer tapGestureForCategoryDineIn;
        /// <summary>
        /// Page that is slid away and asked to run a web view action whenever a leaf item is
        /// tapped.
        /// </summary>
        Views.MenuPage menuPageInstance;
        List<CategoryItem> categories;
        /// <summary>
        /// Filled by CreateMenuList from the dine-in category's children; CreateDineInMenuList
        /// reads it afterwards.
        /// </summary>
        List<ChildItem> dineInCategories;
        /// <summary>
        /// Scratch fields overwritten for each row while building, so after a build they hold only
        /// the last row's views.
        /// </summary>
        Image expand;
        Label name;
        Grid countImage;
        Image icon;
        /// <summary>
        /// Assigned only in CreateMenu, so ShowDeliveryMenu and ShowDineInMenu need CreateMenu to
        /// have run first.
        /// </summary>
        ScrollView menuListScrollView;
        ScrollView menuListDineInScrollView;

        public MenuCreator(List<CategoryItem> categories, Views.MenuPage menuPage)
        {
            this.categories = categories;
            dineInCategories = new List<ChildItem>();
            menuPageInstance= menuPage;
        }
        

        /// <summary>
        /// Builds both lists and returns the grid that holds them, with the delivery list visible.
        /// Recognizers are created first because CreateMenuList attaches them to each row as it
        /// goes.
        /// </summary>
        public Grid CreateMenu()
        {
            StackLayout deliveryItemList = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

            tapGestureForCategory = new TapGestureRecognizer();
            tapGestureForCategory.Tapped += OnTapped;

            tapGestureForMenu = new TapGestureRecognizer();
            tapGestureForMenu.Tapped += OnMenuTapped;

            tapGestureForSubMenu = new TapGestureRecognizer();
            tapGestureForSubMenu.Tapped += OnSubMenuTapped;

            panGestureForCategory = new PanGestureRecognizer();
            panGestureForCategory.PanUpdated += OnTapped;

            tapGestureForCategoryDineIn = new TapGestureRecognizer();
            tapGestureForCategoryDineIn.Tapped += OnTappedDineIn;

            // Must run before CreateDineInMenuList, since this pass is what fills
            // dineInCategories.
            deliveryItemList = CreateMenuList(deliveryItemList, categories, false);

            StackLayout dineInItemList = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };

            dineInItemList = CreateDineInMenuList(dineInItemList, dineInCategories);



            menuListScrollView = new ScrollView { 
                Content = deliveryItemList,
                VerticalOptions = LayoutOptions.EndAndExpand};

            menuListDineInScrollView = new ScrollView
            {
                Content = dineInItemList,
                VerticalOptions = LayoutOptions.EndAndExpand
        
            };


            // Both scroll views are placed in row 1, column 0, overlapping each other, so their
            // IsVisible flags alone decide which list shows; row 0 is left empty.
            Grid items = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},

                },
                Children =
                {
                    {menuListScrollView, 0, 1},
                    {menuListDineInScrollView, 0, 1}
                }
            };

            menuListDineInScrollView.IsVisible = false;
            menuListScrollView.IsVisible = true;



            return items;
        }

        public void ShowDeliveryMenu()
        {
            menuListDineInScrollView.IsVisible = false;
            menuListScrollView.IsVisible = true;

        }

        public void ShowDineInMenu()
        {
            menuListDineInScrollView.IsVisible = true;
            menuListScrollView.IsVisible= false;

        }

        /// <summary>
        /// Adds one row per category to itemList. When isDineIn is false, the category matching
        /// Constants.DineIn gets no row; its children go to dineInCategories instead.
        /// </summary>
        private StackLayout CreateMenuList(StackLayout itemList, List<CategoryItem> categories, bool isDineIn)
        {
            foreach (var item in categories)
            {
                // The caption is upper-cased before comparing, so "Dine In" and "DINE IN" both
                // match if Constants.DineIn is the upper-case form.
                if(item.Caption.ToUpper().Equals(Constants.DineIn) && isDineIn == false)
                {
                    foreach (var child in item.ChildItems)
                    {
                        dineInCategories.Add(child);
                    }
                    continue;
                }

                // The handlers read the category back from BindingContext to decide whether to
                // expand or navigate.
                StackLayout menuItem = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, BindingContext =  item };
                
                icon = new Image { Source = item.IconName, Margin = new Thickness(10, 10, -5, 10), HorizontalOptions = LayoutOptions.Start, WidthRequest = 40 };
               


                // The width is 60% of the screen, e.g. App.ScreenWidth 400 gives 400 * 60 / 100 =
                // 240.
                name = new Label { Text = item.Caption.ToUpper(), HorizontalTextAlignment= TextAlignment.Start, LineBreakMode= LineBreakMode.TailTruncation, WidthRequest = (App.ScreenWidth * 60 / 100), FontAttributes=( FontAttributes.Bold), TextColor=(Color.FromHex("#333333")), Margin = new Thickness(0, 10), FontFamily = SetFont(), FontSize = 22 };

                countImage = new Grid
                {
                    RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},


                },
                 

                };

                // On iOS the badge gets a 45-unit left margin; every other platform uses 0.
                switch ( Device.RuntimePlatform)
                {
                    case "iOS":
                        {
                            countImage.Margin = new Thickness(45, 2, 5, 2);
                            break;
                        }
                    case "Android":
                        {
                            countImage.Margin = new Thickness(0, 2, 5, 2);
                            break;
                        }
                    default:
                        {
                            countImage.Margin = new Thickness(0, 2, 5, 2);
                            break;
                        }
                }
                

                // The bell image and the count label go into the same cell, so the count is drawn
                // over the bell.
                countImage.Children.Add(new Image { Source = "bell", VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand , WidthRequest = 100 }, 0, 2);


                countImage.Children.Add(new Label { Text = App.Notificationcount, TextColor = (Color.FromHex("#ffffff")), FontSize=14, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions= LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontAttributes = (FontAttributes.Bold) }, 0, 2);

                

                // The badge is hidden only when the count text is exactly "0".
                if(App.Notificationcount == "0")
                {
                    countImage.IsVisible = false;
                }
                else
                {
                    countImage.IsVisible = true;
                }

                // Rows without children still get an empty Image, so the caption row keeps the
                // same child layout either way.
                if (item.ChildItems != null && item.ChildItems.Count > 0)
                {
                    expand = new Image { Source = "arrowdown", Margin = new Thickness(15, 0), HorizontalOptions = LayoutOptions.EndAndExpand };
                }
                else 
                {
                    expand = new Image();
                }
                
                
                // Caption row children are icon (0), name (1), the badge (2, Notifications only)
                // and expand last. OnTapped and ClearOtherChildren read index 2 as the arrow
                // image.
                StackLayout captionChildLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions= LayoutOptions.FillAndExpand};
                captionChildLayout.Children.Add(icon);
                captionChildLayout.Children.Add(name);

                // An exact, case-sensitive match on the caption as given, not the upper-cased
                // text.
                if (item.Caption.Equals("Notifications"))
                {
                    captionChildLayout.Children.Add(countImage);
                }
                
                captionChildLayout.Children.Add(expand);



                menuItem.Children.Add(captionChildLayout);
                // The separator becomes child 1 of the row, after the caption row at 0; ClearChild
                // keeps these two and removes everything appended later.
                menuItem.Children.Add(new BoxView { Color = Color.FromHex("#e6e6e6"), HeightRequest = 1, Margin = new Thickness(8, 0, 12, 0) });

                menuItem.GestureRecognizers.Add(tapGestureForCategory);

                itemList.Children.Add(menuItem);

            }

            return itemList;
        }

        /// <summary>
        /// Builds the dine-in rows. It mirrors CreateMenuList but has no icon and no badge, so the
        /// arrow image sits at index 1 of the caption row.
        /// </summary>
        private StackLayout CreateDineInMenuList(StackLayout dineInItemList, List<ChildItem> categories)
        {
            foreach (var item in categories)
            {
                StackLayout menuItem = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, BindingContext = item };
                name = new Label { Text = item.Caption.ToUpper(), FontAttributes = (FontAttributes.Bold), TextColor = (Color.FromHex("#333333")), Margin = new Thickness(15, 10), FontFamily = SetFont(), FontSize = 22 };

                if (item.ChildItems != null && item.ChildItems.Count > 0)
                {
                    expand = new Image { Source = "arrowdown", Margin = new Thickness(15, 0), HorizontalOptions = LayoutOptions.EndAndExpand };
                }
                else
                {
                    expand = new Image();
                }


                StackLayout captionChildLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                captionChildLayout.Children.Add(name);
                captionChildLayout.Children.Add(expand);



                menuItem.Children.Add(captionChildLayout);
                // Gestures are not children, so adding the recognizer before the separator still
                // leaves the separator at child index 1.
                menuItem.GestureRecognizers.Add(tapGestureForCategoryDineIn);
                menuItem.Children.Add(new BoxView { Color = Color.FromHex("#e6e6e6"), HeightRequest = 1, Margin = new Thickness(8, 0, 12, 0) });

               

                dineInItemList.Children.Add(menuItem);

            }

            return dineInItemList;
        }


        /// <summary>
        /// Handles taps on delivery rows. If the category has children, the tap toggles it open or
        /// closed; otherwise it runs the category's action. Other open rows are collapsed first, so
        /// at most one top-level row stays expanded.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {

            StackLayout selectedLayout = sender as StackLayout;
            StackLayout parent = selectedLayout.Parent as StackLayout;

            // Runs before the toggle, so the tapped row's own state is left for the code below to
            // flip.
            ClearOtherChildren(parent, selectedLayout);

            CategoryItem selectedCategory = selectedLayout.BindingContext as CategoryItem;

            // Index 2 is the arrow image only when no badge precedes it; on the Notifications row
            // the cast gives null.
            Image nextButton = ((selectedLayout.Children[0] as StackLayout).Children[2] as Image );

            if (selectedCategory.ChildItems != null && selectedCategory.ChildItems.Count > 0)
            {
                if (selectedCategory.IsSelected == false)
                {

                    nextButton.Source = "arrowup.png";
                    selectedCategory.IsSelected = true;
                }
                else
                {
                    selectedCategory.IsSelected = false;
                    nextButton.Source = "arrowdown.png";
                    // Collapsing removes every child after the caption row and separator.
                    ClearChild(selectedLayout, true);

                    return;
                }

                foreach (var child in selectedCategory.ChildItems)
                {
                
                    StackLayout menuItem = new StackLayout { BindingContext = child };
                    // Child views are rebuilt on each expand, so each child starts collapsed to
                    // match its new, unexpanded view.
                    child.IsSelected = false;
                    name = new Label { Text = child.Caption.ToUpper(), FontSize = 18, TextColor = (Color.FromHex("#333333")),  Margin = new Thickness(40, 15), FontAttributes = (FontAttributes.Bold), FontFamily= SetFont()};


                    if (child.ChildItems != null && child.ChildItems.Count > 0)
                    {
                        expand = new Image { Source = "arrowsubmenudown.png", HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(20, 10) };
                    }
                    else
                    {
                        expand = new Image();
                    }

                    StackLayout captionChildLayout = new StackLayout { Orientation = StackOrientation.Horizontal, };
                    captionChildLayout.Children.Add(name);
                    captionChildLayout.Children.Add(expand);

                    menuItem.Children.Add(captionChildLayout);
                    // Second-level rows use tapGestureForMenu, which handles them in OnMenuTapped.
                    menuItem.GestureRecognizers.Add(tapGestureForMenu);

                    // Appended after the separator, at index 2 and beyond, which is the range
                    // ClearChild removes.
                    selectedLayout.Children.Add(menuItem);
                }
            }

            else
            {

                // Slides the menu page left by one screen width over 250 ms. The returned task is
                // not awaited, so the action call below starts while the animation runs.
                menuPageInstance.TranslateTo((-App.ScreenWidth), menuPageInstance.TranslationY, 250);

                // Reads Action.ActionValue.ActionName from the tapped category and hands it to the
                // page.
                menuPageInstance.CallWebViewNativeMethod(selectedCategory.Action.ActionValue.ActionName.ToString());

            }
        }

        /// <summary>
        /// Dine-in version of OnTapped. It works on ChildItem rows, whose arrow image sits at
        /// caption index 1, and uses ClearOtherChildrenDineIn to collapse the other rows.
        /// </summary>
        void OnTappedDineIn(object sender, EventArgs e)
        {
            StackLayout selectedLayout = sender as StackLayout;
            StackLayout parent = selectedLayout.Parent as StackLayout;

            ClearOtherChildrenDineIn(parent, selectedLayout);

            ChildItem selectedCategory = selectedLayout.BindingContext as ChildItem;

            if (selectedCategory.ChildItems != null && selectedCategory.ChildItems.Count > 0)
            { 
            
            // The arrow is read only inside the has-children branch, where index 1 holds the
            // arrowdown image.
            Image nextButton = ((selectedLayout.Children[0] as StackLayout).Children[1] as Image);


                
                if (selectedCategory.IsSelected == false)
                {

                    nextButton.Source = "arrowup.png";
                    selectedCategory.IsSelected = true;
                }
                else
                {
                    selectedCategory.IsSelected = false;
                    nextButton.Source = "arrowdown.png";
                    ClearChild(selectedLayout, true);

                    return;
                }

                foreach (var child in selectedCategory.ChildItems)
                {

                    StackLayout menuItem = new StackLayout { BindingContext = child };
                    child.IsSelected = false;
                    name = new Label { Text = child.Caption.ToUpper(), FontSize = 18, TextColor = (Color.FromHex("#333333")), Margin = new Thickness(40, 15), FontFamily = SetFont(), FontAttributes = (FontAttributes.Bold) };


                    if (child.ChildItems != null && child.ChildItems.Count > 0)
                    {
                        expand = new Image { Source = "arrowsubmenudown.png", HorizontalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(20, 10) };
                    }
                    else
                    {
                        expand = new Image();
                    }

                    StackLayout captionChildLayout = new StackLayout { Orientation = StackOrientation.Horizontal, };
                    captionChildLayout.Children.Add(name);
                    captionChildLayout.Children.Add(expand);

                    menuItem.Children.Add(captionChildLayout);
                    menuItem.GestureRecognizers.Add(tapGestureForMenu);

                    selectedLayout.Children.Add(menuItem);
                }
            }

            else
            {
                menuPageInstance.TranslateTo((-App.ScreenWidth), menuPageInstance.TranslationY, 250);

                menuPageInstance.CallWebViewNativeMethod(selectedCategory.Action.ActionValue.ActionName.ToString());

            }
        }

        /// <summary>
        /// Handles taps on second-level rows under both lists. It toggles a third level of plain
        /// labels or runs the item's action. It does not collapse sibling rows, so several
        /// second-level rows can be open at once.
        /// </summary>
        void OnMenuTapped(object sender, EventArgs e)
        {
            StackLayout selectedLayout = sender as StackLayout;

            // A local variable that shadows the expand field; in second-level rows the arrow is
            // child 1, after the name.
            Image expand = ((selectedLayout.Children[0] as StackLayout).Children[1] as Image);

            ChildItem selectedCategory = selectedLayout.BindingContext as ChildItem;

            if (selectedCategory.ChildItems != null && selectedCategory.ChildItems.Count > 0)
            {
                if (selectedCategory.IsSelected == false)
                {
                    selectedCategory.IsSelected = true;

                    // Skips setting the arrow when the image has no source, which is how leaf rows
                    // are built.
                    if (expand.Source != null)
                    {
                        expand.Source = "arrowsubmenuup.png";
                    }
                   

                }
                else 
                {
                    if (expand.Source != null)
                    {
                        expand.Source = "arrowsubmenudown.png";
                    }
                    
                    selectedCategory.IsSelected = false;

                    // Passing false keeps only child 0, the caption row, because second-level rows
                    // have no separator.
                    ClearChild(selectedLayout,false);

                    return;
                }


                foreach (var child in selectedCategory.ChildItems)
                {
                    // Third-level items are single labels bound to their ChildItem, drawn in a
                    // lighter gray and the regular font.
                    Label name = new Label { Text = child.Caption.ToUpper(), Margin = new Thickness(55, 15),  TextColor = (Color.FromHex("#555555")), BindingContext = child  , FontSize = 18, FontFamily = SetFontForSubMenu() };


                    name.GestureRecognizers.Add(tapGestureForSubMenu);

                    selectedLayout.Children.Add(name);
                }
                    
                    
            }
            else
            {

                menuPageInstance.TranslateTo((-App.ScreenWidth), menuPageInstance.TranslationY, 250);

                menuPageInstance.CallWebViewNativeMethod(selectedCategory.Action.ActionValue.ActionName.ToString());

            }

        }

        /// <summary>
        /// Handles taps on third-level labels, which are always treated as leaves: the page slides
        /// away and the label's action runs.
        /// </summary>
        void OnSubMenuTapped(object sender, EventArgs e)
        {
            Label selectedLayout = sender as Label;

            ChildItem selectedCategory = selectedLayout.BindingContext as ChildItem;

            menuPageInstance.TranslateTo((-App.ScreenWidth), menuPageInstance.TranslationY, 250);

            menuPageInstance.CallWebViewNativeMethod(selectedCategory.Action.ActionValue.ActionName.ToString());

        }

        /// <summary>
        /// Removes every child after the first two (isSubMenu true) or after the first one (false).
        /// The count is read once and the removal index stays fixed, so each pass takes the next
        /// trailing child. For example, a row with count 5 and isSubMenu true removes at index 2
        /// three times (at loop indexes 2, 3 and 4), leaving 2 children.
        /// </summary>
        private void ClearChild(StackLayout root, bool isSubMenu)
        {

            int count = root.Children.Count;
            for (int index = 0; index < count; index++)

            {
                if (isSubMenu)
                {
                    if (index > 1)
                    {
                        root.Children.RemoveAt(2);
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        root.Children.RemoveAt(1);
                    }
                }
            }
        }

        /// <summary>
        /// Collapses every delivery row other than selectedLayout whose category is marked
        /// selected. It resets the flag, turns the arrow back down and strips the appended
        /// children.
        /// </summary>
        void ClearOtherChildren(StackLayout parentLayout, StackLayout selectedLayout)


        {

            int count = parentLayout.Children.Count;
            for (int index = 0; index < count; index++)

            {
                if ((parentLayout.Children[index] != selectedLayout) && (parentLayout.Children[index].BindingContext as CategoryItem).IsSelected)
                {
                    (parentLayout.Children[index].BindingContext as CategoryItem).IsSelected = false;
                    StackLayout clearLayout = parentLayout.Children[index] as StackLayout;
                    Image nextButton = ((clearLayout.Children[0] as StackLayout).Children[2] as Image);
                    // Guards the Notifications row, where caption index 2 holds the badge grid
                    // rather than an Image.
                    if (nextButton != null)
                    {
                        nextButton.Source = "arrowdown.png";
                    }
                    ClearChild((parentLayout.Children[index] as StackLayout), true);

                }
            }
        }

        /// <summary>
        /// Dine-in version of ClearOtherChildren, reading the arrow at caption index 1 because
        /// dine-in rows have no icon.
        /// </summary>
        void ClearOtherChildrenDineIn(StackLayout parentLayout, StackLayout selectedLayout)


        {

            int count = parentLayout.Children.Count;
            for (int index = 0; index < count; index++)

            {
                if ((parentLayout.Children[index] != selectedLayout) && (parentLayout.Children[index].BindingContext as ChildItem).IsSelected)
                {
                    (parentLayout.Children[index].BindingContext as ChildItem).IsSelected = false;
                    StackLayout clearLayout = parentLayout.Children[index] as StackLayout;

                    // Skips any child of the list that is not a StackLayout; its flag has already
                    // been reset above.
                    if (clearLayout != null)
                    {
                        Image nextButton = ((clearLayout.Children[0] as StackLayout).Children[1] as Image);
                        if (nextButton != null)
                        {
                            nextButton.Source = "arrowdown.png";
                        }
                        ClearChild((parentLayout.Children[index] as StackLayout), true);
                    }

                }
            }
        }

        /// <summary>
        /// Returns the platform-specific font family name for headings. On Android it uses the
        /// file#family form that Xamarin.Forms expects for bundled font files.
        /// </summary>
        public String SetFont()
        {
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    return "BebasNeue";
                case "Android":
                    return "BebasNeue.otf#BebasNeue";
                default:
                    return "BEBAS___";
            }
        }

        /// <summary>
        /// Returns the font family used for third-level labels. Platforms other than iOS and
        /// Android get the same fallback name as SetFont.
        /// </summary>
        public String SetFontForSubMenu()
        {
            switch (Device.RuntimePlatform)
            {
                case "iOS":
                    return "BebasNeueRegular";
                case "Android":
                    return "BebasNeue Regular.otf#BebasNeue Regular";
                default:
                    return "BEBAS___";
            }
        }
    }
}
