/* Stands in for Windows' Iphlpapi.dll, which Mono finds as libIphlpapi.so beside VW1404C.exe.
 * SendARP looks DestIP up in the kernel's ARP table (/proc/net/arp), which a ping just before
 * fills: on a complete entry it writes the six MAC bytes to MacAddr, sets PhyAddrLen to 6 and
 * returns 0; otherwise it returns ERROR_BAD_NET_NAME. */
#include <stdio.h>
#include <string.h>
#include <arpa/inet.h>

#define ERROR_BAD_NET_NAME 67
#define ATF_COM 0x2

/* DestIP holds the address in network byte order, as IPAddress.Address gives it. */
int SendARP(int DestIP, int SrcIP, unsigned char *MacAddr, int *PhyAddrLen)
{
    struct in_addr dest;
    char line[256], ip[64], mac[32];
    unsigned int flags, b[6];
    int i, result = ERROR_BAD_NET_NAME;
    FILE *arp = fopen("/proc/net/arp", "r");

    if (!arp)
        return result;
    memcpy(&dest, &DestIP, sizeof dest);
    while (result != 0 && fgets(line, sizeof line, arp)) {
        if (sscanf(line, "%63s %*s %x %31s", ip, &flags, mac) == 3 && (flags & ATF_COM) &&
            strcmp(ip, inet_ntoa(dest)) == 0 &&
            sscanf(mac, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) == 6) {
            for (i = 0; i < 6; i++)
                MacAddr[i] = (unsigned char)b[i];
            *PhyAddrLen = 6;
            result = 0;
        }
    }
    fclose(arp);
    return result;
}
