/*
 * Stand-in for the Windows API's kernel32 LCMapString, for Mono on Linux.
 * Only the flags that BaseClass.Text uses: LCMAP_SIMPLIFIED_CHINESE and
 * LCMAP_TRADITIONAL_CHINESE hand the text on to OpenCC (t2s.json, s2t.json);
 * LCMAP_FULLWIDTH and LCMAP_HALFWIDTH map ASCII '!'..'~' to U+FF01..U+FF5E and
 * the space to U+3000, and back. Strings are UTF-16; the locale is ignored.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <opencc/opencc.h>

#define LCMAP_HALFWIDTH           0x00400000
#define LCMAP_FULLWIDTH           0x00800000
#define LCMAP_SIMPLIFIED_CHINESE  0x02000000
#define LCMAP_TRADITIONAL_CHINESE 0x04000000

/* Converts inLen bytes between encodings into a new buffer; its length in bytes goes to outLen. */
static char *recode(const char *to, const char *from, const char *in, size_t inLen, size_t *outLen)
{
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1) return NULL;
    size_t size = inLen * 4 + 4, left = size;
    char *out = malloc(size), *p = out, *src = (char *)in;
    if (iconv(cd, &src, &inLen, &p, &left) == (size_t)-1) { free(out); out = NULL; }
    else { *outLen = size - left; *p = 0; }
    iconv_close(cd);
    return out;
}

static int convertChinese(const char *config, const uint16_t *src, int cchSrc, uint16_t *dest, int cchDest)
{
    size_t len8, len16;
    int n = 0;
    char *utf8 = recode("UTF-8", "UTF-16LE", (const char *)src, (size_t)cchSrc * 2, &len8);
    if (!utf8) return 0;
    opencc_t od = opencc_open(config);
    if (od != (opencc_t)-1) {
        char *converted = opencc_convert_utf8(od, utf8, len8);
        if (converted) {
            uint16_t *utf16 = (uint16_t *)recode("UTF-16LE", "UTF-8", converted, strlen(converted), &len16);
            if (utf16) {
                n = (int)(len16 / 2) < cchDest ? (int)(len16 / 2) : cchDest;
                memcpy(dest, utf16, (size_t)n * 2);
                free(utf16);
            }
            opencc_convert_utf8_free(converted);
        }
        opencc_close(od);
    }
    free(utf8);
    return n;
}

int LCMapString(int locale, int flags, const uint16_t *src, int cchSrc, uint16_t *dest, int cchDest)
{
    (void)locale;
    if (flags & LCMAP_SIMPLIFIED_CHINESE) return convertChinese("t2s.json", src, cchSrc, dest, cchDest);
    if (flags & LCMAP_TRADITIONAL_CHINESE) return convertChinese("s2t.json", src, cchSrc, dest, cchDest);

    int n = cchSrc < cchDest ? cchSrc : cchDest;
    for (int i = 0; i < n; i++) {
        uint16_t c = src[i];
        if (flags & LCMAP_FULLWIDTH) {
            if (c == 0x20) c = 0x3000;
            else if (c >= 0x21 && c <= 0x7E) c += 0xFEE0;
        } else if (flags & LCMAP_HALFWIDTH) {
            if (c == 0x3000) c = 0x20;
            else if (c >= 0xFF01 && c <= 0xFF5E) c -= 0xFEE0;
        }
        dest[i] = c;
    }
    return n;
}
