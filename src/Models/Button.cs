/*
 * Pairs a button id with its name; both must be supplied when a button is created.
 */
namespace EvveLin.Models
{
    public class Button
    {
        public int buttonId { get; set; }
        public string buttonName { get; set; }

        public Button(int buttonId, string buttonName)
        {
            this.buttonId = buttonId;
            this.buttonName = buttonName;
        }

    }


}
