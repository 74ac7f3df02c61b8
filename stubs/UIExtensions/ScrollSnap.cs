// Stand-in for the UI Extensions ScrollSnap: keeps the page index it is moved to.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public int CurrentPage { get; set; }

        public void PreviousScreen()
        {
            if (CurrentPage > 0)
                CurrentPage--;
        }
    }
}
