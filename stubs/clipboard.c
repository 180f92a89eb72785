/* Stand-in for the Windows clipboard, which is never missing: Mono finds no clipboard at all
   while nothing owns the X clipboard, as after the program empties it. Run by stubs/run, this
   puts an empty text there (with xclip) whenever the X clipboard has no owner, asking the
   X server alone, never the owner; stubs/run ends it when its command ends. */
#include <stdlib.h>
#include <unistd.h>
#include <X11/Xlib.h>

int main(void)
{
    Display *display = XOpenDisplay(NULL);
    Atom clipboard;

    if (display == NULL)
    {
        return 1;
    }
    clipboard = XInternAtom(display, "CLIPBOARD", False);
    for (;;)
    {
        if (XGetSelectionOwner(display, clipboard) == None)
        {
            system("printf '' | xclip -selection clipboard");
        }
        usleep(100000);
    }
}
