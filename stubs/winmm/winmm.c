/* Stand-in for the Windows sound device (winmm.dll), built by ucore_emulator's project as
 * libwinmm.so beside the emulator. NAudio's WaveOut calls these waveOut* functions; each one
 * accepts and succeeds (MMSYSERR_NOERROR), so the emulator's audio runs with no sound device. */
#include <stdint.h>

int waveOutGetNumDevs(void) { return 1; }
int waveOutOpen(intptr_t *hWaveOut) { *hWaveOut = 1; return 0; }
int waveOutPrepareHeader(void) { return 0; }
int waveOutUnprepareHeader(void) { return 0; }
int waveOutWrite(void) { return 0; }
int waveOutReset(void) { return 0; }
int waveOutClose(void) { return 0; }
int waveOutPause(void) { return 0; }
int waveOutRestart(void) { return 0; }
int waveOutGetPosition(void) { return 0; }
int waveOutSetVolume(void) { return 0; }
int waveOutGetVolume(intptr_t hWaveOut, uint32_t *volume) { *volume = 0xFFFFFFFF; return 0; }
int waveOutGetDevCaps(void) { return 0; }
