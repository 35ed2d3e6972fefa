/*
 * Stand-in for the game client Alvorio.bin, which is not part of this project: it does nothing
 * and stays open until it is closed or killed.
 */
#include <unistd.h>

int main(void)
{
    for (;;) pause();
}
