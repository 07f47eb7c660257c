using Xamarin.Forms;

namespace GaldeMex
{
    public class InAppView : Frame
    {
        public InAppView()
        {
            // Le constructeur initialise OutlineColor à White
            // avec cette méthode, on rend cet outline transparent
            this.OutlineColor = Color.Transparent;    //Couleur du bord
            this.Padding = 0;
            this.BackgroundColor = Color.Transparent;  //Couleur du fond
            this.HasShadow = false;         //Pas d'ombre
        }
    }
}
