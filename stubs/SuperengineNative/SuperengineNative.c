/*
 * Stand-in for the I/O board's native library SuperengineNative: there is no device, only a queue
 * of board messages in memory. native_init succeeds unless the environment sets
 * SUPERENGINE_NO_BOARD. io_return_coin and io_return_ticket set a player's pending payout, and each
 * io_tick then queues one ejection message (type 6 for a coin, 7 for a ticket, player in bits 8-15)
 * until it is paid. stub_queue_msg and stub_lose_power exist only here, for the start to play the
 * cabinet: the first queues a raw message as the board sends it, the second makes check_lose_power
 * answer true. Booleans are ints, as the default marshalling of the C# imports expects.
 */
#include <stdlib.h>
#include <string.h>

#define QUEUE_SIZE 1024
#define PLAYERS 256

static int queue[QUEUE_SIZE];
static int head, count;
static int pending_coins[PLAYERS], pending_tickets[PLAYERS];
static int lights[PLAYERS];
static int power_lost;

static void push(int msg)
{
    if (count < QUEUE_SIZE) {
        queue[(head + count) % QUEUE_SIZE] = msg;
        count++;
    }
}

int native_init(void)
{
    head = count = 0;
    memset(pending_coins, 0, sizeof pending_coins);
    memset(pending_tickets, 0, sizeof pending_tickets);
    return getenv("SUPERENGINE_NO_BOARD") == NULL;
}

void native_shutdown(void)
{
}

int io_tick(void)
{
    for (int p = 0; p < PLAYERS; p++) {
        if (pending_coins[p] > 0) {
            pending_coins[p]--;
            push(6 | p << 8);
        }
        if (pending_tickets[p] > 0) {
            pending_tickets[p]--;
            push(7 | p << 8);
        }
    }
    return 1;
}

int io_get_msg(void)
{
    if (count == 0) {
        return -1;
    }
    int msg = queue[head];
    head = (head + 1) % QUEUE_SIZE;
    count--;
    return msg;
}

int io_set_light(unsigned char player, int light1, int light2)
{
    lights[player] = (light1 ? 1 : 0) | (light2 ? 2 : 0);
    return 0;
}

int io_return_coin(unsigned char player, int number)
{
    pending_coins[player] = number;
    return 0;
}

int io_return_ticket(unsigned char player, int number)
{
    pending_tickets[player] = number;
    return 0;
}

int check_lose_power(void)
{
    return power_lost;
}

void stub_queue_msg(int msg)
{
    push(msg);
}

void stub_lose_power(int lost)
{
    power_lost = lost;
}
