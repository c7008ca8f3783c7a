/*
 * Shows the photos held in the shared vellaNixCore.dicPhoto as a bindable collection with an order
 * count on each photo, and keeps a running total and a price subtotal. The constructor parses the
 * unit price, seeds the running total from iToChoose, builds Photo rows with a fallback image for
 * data that is not base64, and enables the page's add-to-cart action only when at least one photo
 * exists. AddCommand and MinusCommand change the shown photo's count, copy it to the matching
 * entry in dicPhoto, move the running total and recompute strSubTotal.
 */
using mivanor.Class;
using mivanor.Pages;
using vellaNixCore;
using InteractiveAlert;
using Plugin.Toast;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace mivanor.ViewModels
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    public class PhotoViewModel : BaseViewModel
    {
        public ObservableCollection<Photo> PhotoCol
        {
            get
            {
                return _PhotoCol;
            }
            set
            {
                if (object.Equals(_PhotoCol, value))
                    return;
                _PhotoCol = value;
                OnPropertyChanged("PhotoCol");
            }
        }

        public int iBalance
        {
            get
            {
                return _iBalance;
            }
            set
            {
                if (_iBalance == value)
                    return;
                _iBalance = value;
                OnPropertyChanged("iBalance");
            }
        }

        public bool isRemain
        {
            get
            {
                return _isRemain;
            }
            set
            {
                if (_isRemain == value)
                    return;
                _isRemain = value;
                OnPropertyChanged("isRemain");
            }
        }

        public bool isFull
        {
            get
            {
                return _isFull;
            }
            set
            {
                if (_isFull == value)
                    return;
                _isFull = value;
                OnPropertyChanged("isFull");
            }
        }

        public string strSubTotal
        {
            get
            {
                return _strSubTotal;
            }
            set
            {
                // Ordinal comparison, so only an exact text change raises a notification.
                if (string.Equals(_strSubTotal, value, StringComparison.Ordinal))
                    return;
                _strSubTotal = value;
                OnPropertyChanged("strSubTotal");
            }
        }

        public Command<object> MinusCommand
        {
            get
            {
                return _MinusCommand;
            }
            set
            {
                if (object.Equals(_MinusCommand, value))
                    return;
                _MinusCommand = value;
                OnPropertyChanged("MinusCommand");
            }
        }

        public Command<object> AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                if (object.Equals(_AddCommand, value))
                    return;
                _AddCommand = value;
                OnPropertyChanged("AddCommand");
            }
        }

        public PhotoViewModel(int iToChoose, string strUPrice)
        {
            PhotoCol = new ObservableCollection<Photo>();

            // A price that cannot be parsed leaves _dUPrice at 0, which makes trGetSubTotal show
            // an empty subtotal.
            double.TryParse(strUPrice, out _dUPrice);
            strSubTotal = string.Empty;
            iBalance = 0;

            // The running total starts from the caller's count, not from the ordered values stored
            // in dicPhoto.
            ttlOrdered = iToChoose;
            trGetSubTotal(ttlOrdered);

            foreach (var item in vellaNixCore.dicPhoto)
            {
                string strImg = item.Value.strImage;
                // Image data that fails the base64 check is replaced by
                // braviNexClass.strImageNotFound, so the decoding below does not fail on it.
                if (!vellaNixCore.trBase64Check(strImg))
                {
                    strImg = braviNexClass.strImageNotFound;
                }

                // strImg is declared inside the loop, so each factory captures its own photo's
                // data and decodes it each time the image is read.
                PhotoCol.Add(new Photo
                {
                    id = item.Value.id,
                    Image = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(strImg))),
                    ordered = item.Value.ordered
                });
            }

            if (PhotoCol.Count > 0)
            {
                PhotoCollectionPage.GetInstance().trEnableAddToCart(true);
            }
            else
            {
                PhotoCollectionPage.GetInstance().trEnableAddToCart(false);
            }

            MinusCommand = new Command<object>(OnMinus);
            AddCommand = new Command<object>(OnAdd);
        }

        /// <summary>
        /// Expects the command parameter to be a Photo; anything else gives null, and photo.id then
        /// throws.
        /// </summary>
        void OnMinus(object obj)
        {
            var photo = obj as Photo;
            var shownPhoto = PhotoCol.FirstOrDefault(i => i.id == photo.id);

            // Stops the count going below zero; this reads shownPhoto before the null check below, so a
            // missing photo throws here.
            if (shownPhoto.ordered == 0)
                return;

            if (shownPhoto != null)
                shownPhoto.ordered--;

            Photo storedPhoto;
            // dicPhoto is keyed by photo id; writing the count back keeps the shared entry equal
            // to the shown row.
            if (vellaNixCore.dicPhoto.TryGetValue(photo.id, out storedPhoto))
            {
                storedPhoto.ordered = shownPhoto.ordered;
            }

            // The total only drops when a count was actually lowered, because a count of zero
            // returned early.
            ttlOrdered--;

            trGetSubTotal(ttlOrdered);
        }

        /// <summary>
        /// Has no upper limit; each call adds one to the photo's count and to the running total.
        /// </summary>
        void OnAdd(object obj)
        {
            var photo = obj as Photo;
            var shownPhoto = PhotoCol.FirstOrDefault(i => i.id == photo.id);

            if (shownPhoto != null)
                shownPhoto.ordered++;

            Photo storedPhoto;
            if (vellaNixCore.dicPhoto.TryGetValue(photo.id, out storedPhoto))
            {
                storedPhoto.ordered = shownPhoto.ordered;
            }

            ttlOrdered++;

            trGetSubTotal(ttlOrdered);
        }

        private void trCheckBalance()
        {
            iBalance = ttlToOrder - ttlOrdered;

            if (iBalance > 0)
            {
                isRemain = true;
                isFull = false;
            }
            else
            {
                isRemain = false;
                isFull = true;
            }

        }

        /// <summary>
        /// Multiplies the unit price by the total count and formats two decimals with the current
        /// culture, so 12.5 × 3 shows "37.50"; a price of zero or less shows nothing.
        /// </summary>
        private void trGetSubTotal(int iOrdered)
        {
            if (_dUPrice <= 0)
            {
                strSubTotal = string.Empty;
                return;
            }

            double dAmt = _dUPrice * iOrdered;

            strSubTotal = String.Format("{0:0.00}", dAmt);
            return;
        }

        /// <summary>
        /// ttlOrdered is the running count across all photos and feeds trGetSubTotal.
        /// </summary>
        int ttlToOrder, ttlOrdered;
        double _dUPrice;
        ObservableCollection<Photo> _PhotoCol;
        int _iBalance;
        bool _isRemain, _isFull;
        string _strSubTotal;
        Command<object> _MinusCommand;
        Command<object> _AddCommand;
    }
}
