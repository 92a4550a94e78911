/* Stand-in: the GDI calls of a screen capture (GetDC, CreateCompatibleDC, CreateDIBSection, SelectObject,
 * StretchBlt, BitBlt, DeleteObject, ReleaseDC, DeleteDC): the screen is the X display's root window,
 * read with XGetImage; a DIB section is a bottom-up bitmap in memory (16 bits a pixel as 5-5-5, or 24
 * or 32). libX11 is the one Mono's Windows Forms loads; it is opened when first used. */
#include <string.h>
#include "ce.h"
#include <stdlib.h>

typedef struct ximage {
    int width, height, xoffset, format;
    char *data;
    int byte_order, bitmap_unit, bitmap_bit_order, bitmap_pad, depth, bytes_per_line, bits_per_pixel;
    unsigned long red_mask, green_mask, blue_mask;
    char *obdata;
    struct {
        void *create_image;
        int (*destroy_image)(struct ximage *);
        unsigned long (*get_pixel)(struct ximage *, int, int);
    } f;
} ximage;

typedef struct { int magic, width, height, bpp; unsigned char *bits; } gdi_bitmap;
typedef struct { int magic, screen; gdi_bitmap *bitmap; } gdi_dc;
#define BITMAP_MAGIC 0x424d4150
#define DC_MAGIC 0x44434458

typedef struct { int32_t biSize, biWidth, biHeight; uint16_t biPlanes, biBitCount; } bitmap_header;

CE_API HANDLE GetDC(HANDLE hwnd)
{
    gdi_dc *dc = calloc(1, sizeof *dc);
    dc->magic = DC_MAGIC;
    dc->screen = hwnd == NULL;
    return dc;
}

CE_API HANDLE CreateCompatibleDC(HANDLE hdc)
{
    gdi_dc *dc = calloc(1, sizeof *dc);
    dc->magic = DC_MAGIC;
    return dc;
}

CE_API HANDLE CreateDIBSection(HANDLE hdc, const bitmap_header *header, DWORD usage, void **bits, HANDLE section, DWORD offset)
{
    gdi_bitmap *bm;
    int height = header->biHeight < 0 ? -header->biHeight : header->biHeight;
    if (header->biWidth <= 0 || height == 0 || (header->biBitCount != 16 && header->biBitCount != 24 && header->biBitCount != 32))
        return NULL;
    bm = calloc(1, sizeof *bm);
    bm->magic = BITMAP_MAGIC;
    bm->width = header->biWidth;
    bm->height = height;
    bm->bpp = header->biBitCount;
    bm->bits = calloc((size_t)height, (size_t)((header->biWidth * header->biBitCount / 8 + 3) & ~3));
    if (bits)
        *bits = bm->bits;
    return bm;
}

CE_API HANDLE SelectObject(HANDLE hdc, HANDLE object)
{
    gdi_dc *dc = hdc;
    gdi_bitmap *previous;
    if (!dc || dc->magic != DC_MAGIC)
        return NULL;
    previous = dc->bitmap;
    dc->bitmap = object;
    return previous;
}

CE_API void DeleteObject(HANDLE object)
{
    gdi_bitmap *bm = object;
    if (bm && bm->magic == BITMAP_MAGIC) {
        bm->magic = 0;
        free(bm->bits);
        free(bm);
    }
}

CE_API void DeleteDC(HANDLE hdc)
{
    gdi_dc *dc = hdc;
    if (dc && dc->magic == DC_MAGIC) {
        dc->magic = 0;
        free(dc);
    }
}

CE_API int ReleaseDC(HANDLE hwnd, HANDLE hdc)
{
    DeleteDC(hdc);
    return 1;
}

static int mask_shift(unsigned long mask)
{
    int n = 0;
    while (mask && !(mask & 1)) { mask >>= 1; n++; }
    return n;
}

CE_API BOOL StretchBlt(HANDLE hdcDest, int x, int y, int width, int height, HANDLE hdcSrc, int xSrc, int ySrc,
                       int widthSrc, int heightSrc, DWORD rop)
{
    xlib *xl = x11();
    gdi_dc *dst = hdcDest, *src = hdcSrc;
    void *dpy;
    ximage *image;
    int i, j, stride;
    if (!dst || dst->magic != DC_MAGIC || !dst->bitmap || !src || src->magic != DC_MAGIC || !src->screen || width <= 0 || height <= 0)
        return FALSE;
    if (!xl || !(dpy = xl->open(NULL)))
        return FALSE;
    image = xl->image(dpy, xl->root(dpy), xSrc, ySrc, widthSrc, heightSrc, ~0UL, 2 /* ZPixmap */);
    if (image) {
        gdi_bitmap *bm = dst->bitmap;
        int rs = mask_shift(image->red_mask), gs = mask_shift(image->green_mask), bs = mask_shift(image->blue_mask);
        stride = (bm->width * bm->bpp / 8 + 3) & ~3;
        for (j = 0; j < height && y + j < bm->height; j++)
            for (i = 0; i < width && x + i < bm->width; i++) {
                unsigned long p = image->f.get_pixel(image, i * widthSrc / width, j * heightSrc / height);
                unsigned r = (p >> rs) & 255, g = (p >> gs) & 255, b = (p >> bs) & 255;
                unsigned char *out = bm->bits + (size_t)(bm->height - 1 - (y + j)) * stride + (size_t)(x + i) * (bm->bpp / 8);
                if (bm->bpp == 16) {
                    unsigned v = ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3);
                    out[0] = v & 255;
                    out[1] = v >> 8;
                } else {
                    out[0] = b;
                    out[1] = g;
                    out[2] = r;
                }
            }
        image->f.destroy_image(image);
    }
    xl->close(dpy);
    return image != NULL;
}

CE_API int BitBlt(HANDLE hdcDest, int x, int y, int width, int height, HANDLE hdcSrc, int xSrc, int ySrc, DWORD rop)
{
    return StretchBlt(hdcDest, x, y, width, height, hdcSrc, xSrc, ySrc, width, height, rop);
}
