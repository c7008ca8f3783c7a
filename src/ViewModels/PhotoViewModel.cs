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
    /// <summary>
    /// Lets the customer set how many of each photo to order and shows the subtotal from the unit
    /// price.
    /// </summary>
    public class PhotoViewModel : BaseViewModel
    {
        public ObservableCollection<Photo> PhotoCol
        {
            get
            {
                return nt;
            }
            set
            {
                if (object.Equals(nt, value))
                    return;
                nt = value;
                OnPropertyChanged("PhotoCol");
            }
        }

        public int iBalance
        {
            get
            {
                return nu;
            }
            set
            {
                if (nu == value)
                    return;
                nu = value;
                OnPropertyChanged("iBalance");
            }
        }

        public bool isRemain
        {
            get
            {
                return nv;
            }
            set
            {
                if (nv == value)
                    return;
                nv = value;
                OnPropertyChanged("isRemain");
            }
        }

        public bool isFull
        {
            get
            {
                return nw;
            }
            set
            {
                if (nw == value)
                    return;
                nw = value;
                OnPropertyChanged("isFull");
            }
        }

        public string strSubTotal
        {
            get
            {
                return nx;
            }
            set
            {
                if (string.Equals(nx, value, StringComparison.Ordinal))
                    return;
                nx = value;
                OnPropertyChanged("strSubTotal");
            }
        }

        public Command<object> MinusCommand
        {
            get
            {
                return ny;
            }
            set
            {
                if (object.Equals(ny, value))
                    return;
                ny = value;
                OnPropertyChanged("MinusCommand");
            }
        }

        public Command<object> AddCommand
        {
            get
            {
                return nz;
            }
            set
            {
                if (object.Equals(nz, value))
                    return;
                nz = value;
                OnPropertyChanged("AddCommand");
            }
        }

        /// <summary>
        /// iToChoose seeds the running total of ordered copies; an unparsable price leaves the unit
        /// price at 0, which hides the subtotal.
        /// </summary>
        public PhotoViewModel(int iToChoose, string strUPrice)
        {
            PhotoCol = new ObservableCollection<Photo>();

            double.TryParse(strUPrice, out _dUPrice);
            strSubTotal = string.Empty;
            iBalance = 0;

            ttlOrdered = iToChoose;
            trGetSubTotal(ttlOrdered);

            foreach (var item in vellaNixCore._Photo)
            {
                string strImg = item.Value.strImage;
                // Photos whose stored image is not valid base64 show the not-found image instead,
                // so decoding never meets bad data.
                if (!vellaNixCore.trBase64Check(strImg))
                {
                    strImg = braviNexClass.strImageNotFound;
                }

                PhotoCol.Add(new Photo
                {
                    id = item.Value.id,
                    Image = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(strImg))),
                    ordered = item.Value.ordered
                });
            }

            // Add to cart is enabled only when there is at least one photo to order.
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

        void OnMinus(object obj)
        {
            var photo = obj as Photo;
            var n = PhotoCol.FirstOrDefault(i => i.id == photo.id);

            // Stops the count going below zero; this reads n before the null check below, so a
            // missing photo throws here.
            if (n.ordered == 0)
                return;

            if (n != null)
                n.ordered--;

            Photo photo1;
            if (vellaNixCore._Photo.TryGetValue(photo.id, out photo1))
            {
                // Writes the new count back to the shared photo store so it outlives this view
                // model.
                photo1.ordered = n.ordered;
            }

            // The running total moves by one with each single-photo change, keeping it equal to
            // the seed plus all changes.
            ttlOrdered--;

            trGetSubTotal(ttlOrdered);
        }

        void OnAdd(object obj)
        {
            var photo = obj as Photo;
            var n = PhotoCol.FirstOrDefault(i => i.id == photo.id);

            if (n != null)
                n.ordered++;

            Photo photo1;
            if (vellaNixCore._Photo.TryGetValue(photo.id, out photo1))
            {
                photo1.ordered = n.ordered;
            }

            ttlOrdered++;

            trGetSubTotal(ttlOrdered);
        }

        /// <summary>
        /// Balance is ttlToOrder minus ttlOrdered; for example 10 to order and 7 ordered leaves 3,
        /// so isRemain is true. Zero or below sets isFull.
        /// </summary>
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

        private void trGetSubTotal(int iOrdered)
        {
            // A zero or negative unit price shows no subtotal instead of 0.00.
            if (_dUPrice <= 0)
            {
                strSubTotal = string.Empty;
                return;
            }

            // For example a unit price of 2.50 and 4 ordered gives "10.00".
            double dAmt = _dUPrice * iOrdered;

            strSubTotal = String.Format("{0:0.00}", dAmt);
            return;
        }

        int ttlToOrder, ttlOrdered;
        double _dUPrice;
        ObservableCollection<Photo> nt;
        int nu;
        bool nv, nw;
        string nx;
        Command<object> ny;
        Command<object> nz;
    }
}
