// Stand-in for the native libmseedDLL.dll: decompress_miniseed over Debian's libmseed 2.x.
#include <libmseed.h>

/// <summary>
/// Unpacks one miniSEED record with its data and copies up to maxSamples samples into output
/// as floats. Returns the number of samples copied, or <= 0 when the record does not unpack.
/// </summary>
int decompress_miniseed(char *input, int length, float *output, int maxSamples)
{
    MSRecord *msr = NULL;
    int count = 0;
    int i;

    if (msr_unpack(input, length, &msr, 1, 0) != MS_NOERROR)
    {
        msr_free(&msr);
        return -1;
    }
    for (i = 0; i < msr->numsamples && i < maxSamples; i++)
    {
        if (msr->sampletype == 'i')
            output[count++] = (float)((int32_t *)msr->datasamples)[i];
        else if (msr->sampletype == 'f')
            output[count++] = ((float *)msr->datasamples)[i];
        else if (msr->sampletype == 'd')
            output[count++] = (float)((double *)msr->datasamples)[i];
        else
            break;
    }
    msr_free(&msr);
    return count;
}
