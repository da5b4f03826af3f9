/*
 * Stand-in for the device vendor's native library csdev.dll. It drives no device: the device is a
 * configuration JSON file, device.json beside this library or the file CSDEV_DEVICE names, read
 * once and then held in memory with the device's password, which starts empty.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*csdev_log_callback)(int level, const char *message);

typedef struct { char name[32], group[32], number[32], version[32]; } csdev_algo;

typedef struct {
    char name[32], firmware_version[32], factory_number[32];
    csdev_algo algorithm;
    int has_password;
    char id[64];
} csdev_info;

typedef struct { char ip_address[16]; int port; csdev_info info; } csdev_tcp;

typedef struct {
    char serial_port[32];
    int baud;
    unsigned char parity;
    int data_bit, stop_bit, slave_id;
    csdev_info info;
} csdev_rtu;

enum { LOG_INFO = 6 };

static csdev_log_callback log_callback;
static int log_level;
static char *config;
static char password[256];

/* Reports one line for a finished call and hands its result back. */
static int report(const char *call, int result)
{
    char line[128];
    if (log_callback && log_level >= LOG_INFO) {
        snprintf(line, sizeof line, "%s: %d", call, result);
        log_callback(LOG_INFO, line);
    }
    return result;
}

static char *read_file(const char *path)
{
    FILE *file = fopen(path, "rb");
    char *text = NULL;
    long size;
    if (!file)
        return NULL;
    if (fseek(file, 0, SEEK_END) == 0 && (size = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0
        && (text = malloc(size + 1)) != NULL) {
        text[fread(text, 1, size, file)] = '\0';
    }
    fclose(file);
    return text;
}

/* Non-zero when the device file cannot be read. */
static int load_device(void)
{
    char path[4096];
    const char *named = getenv("CSDEV_DEVICE");
    Dl_info self;
    char *slash;
    if (config)
        return 0;
    if (!named) {
        if (!dladdr((void *)load_device, &self) || !self.dli_fname)
            return 1;
        snprintf(path, sizeof path - 16, "%s", self.dli_fname);
        slash = strrchr(path, '/');
        strcpy(slash ? slash + 1 : path, "device.json");
        named = path;
    }
    config = read_file(named);
    return config == NULL;
}

static const char *skip_space(const char *p)
{
    while (*p == ' ' || *p == '\t' || *p == '\n' || *p == '\r')
        p++;
    return p;
}

/* Skips one JSON value; returns the text after it, or NULL when it is not JSON. */
static const char *skip_value(const char *p)
{
    const char *start;
    char close;
    p = skip_space(p);
    if (*p == '"') {
        for (p++; *p != '"'; p++)
            if (!*p || (*p == '\\' && !*++p))
                return NULL;
        return p + 1;
    }
    if (*p == '{' || *p == '[') {
        close = *p == '{' ? '}' : ']';
        p = skip_space(p + 1);
        if (*p == close)
            return p + 1;
        for (;;) {
            if (close == '}') {
                p = skip_space(p);
                if (*p != '"' || !(p = skip_value(p)) || *(p = skip_space(p)) != ':')
                    return NULL;
                p++;
            }
            if (!(p = skip_value(p)))
                return NULL;
            p = skip_space(p);
            if (*p == close)
                return p + 1;
            if (*p++ != ',')
                return NULL;
        }
    }
    for (start = p; *p && strchr("+-.0123456789Eaeflnrstu", *p); p++)
        ;
    return p > start ? p : NULL;
}

/* The value of the member key of the JSON object at p, or NULL. */
static const char *member(const char *p, const char *key)
{
    const char *name, *end;
    if (!p || *(p = skip_space(p)) != '{')
        return NULL;
    for (p = skip_space(p + 1); *p == '"'; p = skip_space(*p == ',' ? p + 1 : p)) {
        name = p + 1;
        if (!(end = skip_value(p)) || *(p = skip_space(end)) != ':')
            return NULL;
        p = skip_space(p + 1);
        if ((size_t)(end - 1 - name) == strlen(key) && strncmp(name, key, end - 1 - name) == 0)
            return p;
        if (!(p = skip_value(p)))
            return NULL;
        p = skip_space(p);
    }
    return NULL;
}

/* Copies the text member key of the object into a zeroed buffer, cut to leave its terminator. */
static void copy_text(char *buffer, size_t size, const char *object, const char *key)
{
    const char *value = member(object, key), *end;
    size_t length;
    memset(buffer, 0, size);
    if (!value || *value != '"' || !(end = skip_value(value)))
        return;
    length = (size_t)(end - value - 2);
    memcpy(buffer, value + 1, length < size ? length : size - 1);
}

static void fill_info(csdev_info *info)
{
    const char *algorithm = member(config, "Algorithm");
    copy_text(info->name, sizeof info->name, config, "Name");
    copy_text(info->firmware_version, sizeof info->firmware_version, config, "FirmwareVersion");
    copy_text(info->factory_number, sizeof info->factory_number, config, "FactoryNum");
    copy_text(info->id, sizeof info->id, config, "ID");
    copy_text(info->algorithm.name, sizeof info->algorithm.name, algorithm, "Name");
    copy_text(info->algorithm.group, sizeof info->algorithm.group, algorithm, "Group");
    copy_text(info->algorithm.number, sizeof info->algorithm.number, algorithm, "Number");
    copy_text(info->algorithm.version, sizeof info->algorithm.version, algorithm, "Version");
    info->has_password = password[0] != '\0';
}

static int password_matches(const char *given)
{
    return strcmp(given ? given : "", password) == 0;
}

/* Hands back a new text for the caller to free, or NULL with res non-zero. */
static char *hand_back(const char *call, char *json, int *res)
{
    report(call, *res = json == NULL);
    return json;
}

static char *read_config(const char *call, const char *given, int *res)
{
    return hand_back(call, load_device() == 0 && password_matches(given) ? strdup(config) : NULL, res);
}

static int write_parameter(const char *call, const char *json)
{
    const char *end = json && *skip_space(json) == '{' ? skip_value(json) : NULL;
    return report(call, !end || *skip_space(end) != '\0');
}

static int apply_config(const char *call, const char *json)
{
    char *copy = json ? strdup(json) : NULL;
    if (copy) {
        free(config);
        config = copy;
    }
    return report(call, copy == NULL);
}

static int change_password(const char *call, const char *current, const char *next)
{
    int refused = !password_matches(current);
    if (!refused)
        snprintf(password, sizeof password, "%s", next ? next : "");
    return report(call, refused);
}

void csdev_log_set_callback(csdev_log_callback callback) { log_callback = callback; }

void csdev_log_set_log_level(int level) { log_level = level; }

int csdev_find_dev_tcp(const char *ip_address, int port, csdev_tcp *dev)
{
    int failed = !ip_address || !*ip_address || load_device();
    if (!failed) {
        memset(dev, 0, sizeof *dev);
        snprintf(dev->ip_address, sizeof dev->ip_address, "%s", ip_address);
        dev->port = port;
        fill_info(&dev->info);
    }
    return report("csdev_find_dev_tcp", failed);
}

int csdev_tcp_is_online(csdev_tcp dev) { return report("csdev_tcp_is_online", dev.ip_address[0] != '\0'); }

char *csdev_read_device_config_json_tcp(csdev_tcp dev, const char *given, int *res)
{
    return read_config("csdev_read_device_config_json_tcp", given, res);
}

char *csdev_read_all_device_config_parameters_json_tcp(csdev_tcp dev, const char *json, int *res)
{
    return hand_back("csdev_read_all_device_config_parameters_json_tcp", json ? strdup(json) : NULL, res);
}

int csdev_write_device_config_parameter_json_tcp(csdev_tcp dev, const char *json)
{
    return write_parameter("csdev_write_device_config_parameter_json_tcp", json);
}

int csdev_change_password_tcp(csdev_tcp dev, const char *current, const char *next)
{
    return change_password("csdev_change_password_tcp", current, next);
}

int csdev_reboot_tcp(csdev_tcp dev, const char *given)
{
    return report("csdev_reboot_tcp", !password_matches(given));
}

int csdev_apply_device_config_from_json_string_tcp(csdev_tcp dev, const char *json)
{
    return apply_config("csdev_apply_device_config_from_json_string_tcp", json);
}

int csdev_find_dev_rtu(const char *serial_port, int baud, unsigned char parity, int data_bit, int stop_bit,
                       int slave_id, csdev_rtu *dev)
{
    int failed = !serial_port || !*serial_port || load_device();
    if (!failed) {
        memset(dev, 0, sizeof *dev);
        snprintf(dev->serial_port, sizeof dev->serial_port, "%s", serial_port);
        dev->baud = baud;
        dev->parity = parity;
        dev->data_bit = data_bit;
        dev->stop_bit = stop_bit;
        dev->slave_id = slave_id;
        fill_info(&dev->info);
    }
    return report("csdev_find_dev_rtu", failed);
}

int csdev_rtu_is_online(csdev_rtu dev) { return report("csdev_rtu_is_online", dev.serial_port[0] != '\0'); }

char *csdev_read_device_config_json_rtu(csdev_rtu dev, const char *given, int *res)
{
    return read_config("csdev_read_device_config_json_rtu", given, res);
}

char *csdev_read_all_device_config_parameters_json_rtu(csdev_rtu dev, const char *json, int *res)
{
    return hand_back("csdev_read_all_device_config_parameters_json_rtu", json ? strdup(json) : NULL, res);
}

int csdev_write_device_config_parameter_json_rtu(csdev_rtu dev, const char *json)
{
    return write_parameter("csdev_write_device_config_parameter_json_rtu", json);
}

int csdev_change_password_rtu(csdev_rtu dev, const char *current, const char *next)
{
    return change_password("csdev_change_password_rtu", current, next);
}

int csdev_reboot_rtu(csdev_rtu dev, const char *given)
{
    return report("csdev_reboot_rtu", !password_matches(given));
}

int csdev_apply_device_config_from_json_string_rtu(csdev_rtu dev, const char *json)
{
    return apply_config("csdev_apply_device_config_from_json_string_rtu", json);
}

char *csdev_convert_local_prg_file_to_json(const char *path, int *res)
{
    return hand_back("csdev_convert_local_prg_file_to_json", path ? read_file(path) : NULL, res);
}

void csdev_free_device_config_json(char *json)
{
    free(json);
    report("csdev_free_device_config_json", 0);
}
