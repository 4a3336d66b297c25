{
 "deviceName": "Регулятор РТ-10",
 "firmwareVersion": "1.2",
 "algorithm": {
  "group": "Регуляторы",
  "name": "РТ-10",
  "number": "10",
  "version": "1.2"
 },
 "catalogues": [
  {
   "name": "Регулирование",
   "accessRights": "Read",
   "parameters": [
    {
     "kind": "enum",
     "name": "Режим работы",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 0,
      "sizeBytes": 2
     },
     "defaultValue": {
      "label": "Нагрев",
      "value": 1
     },
     "options": [
      {
       "label": "Стоп",
       "value": 0
      },
      {
       "label": "Нагрев",
       "value": 1
      },
      {
       "label": "Охлаждение",
       "value": 2
      }
     ]
    },
    {
     "kind": "float",
     "name": "Уставка",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 2,
      "sizeBytes": 4
     },
     "defaultValue": "25.0",
     "minValue": "-50",
     "maxValue": "150",
     "suffix": "°C"
    },
    {
     "kind": "fixPoint",
     "name": "Гистерезис",
     "accessRights": "ReadWrite",
     "modbusInfo": {
      "address": 6,
      "sizeBytes": 2
     },
     "defaultValue": "0.5",
     "minValue": "0",
     "maxValue": "10",
     "fixPointPosition": 1,
     "suffix": "°C"
    },
    {
     "kind": "signed",
     "name": "Коррекция датчика",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 8,
      "sizeBytes": 2
     },
     "defaultValue": "0",
     "minValue": "-100",
     "maxValue": "100"
    },
    {
     "kind": "bool",
     "name": "Автозапуск",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 10,
      "sizeBytes": 2
     },
     "defaultValue": true
    },
    {
     "kind": "fixPoint",
     "name": "Коэффициент усиления",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 80,
      "sizeBytes": 2
     },
     "defaultValue": "1.00",
     "minValue": "0",
     "maxValue": "9.99",
     "fixPointPosition": 2
    }
   ],
   "children": [
    {
     "name": "Аварии",
     "accessRights": "Read",
     "parameters": [
      {
       "kind": "unsigned",
       "name": "Маска аварий",
       "accessRights": "Write",
       "modbusInfo": {
        "address": 12,
        "sizeBytes": 2
       },
       "defaultValue": "3",
       "minValue": "0",
       "maxValue": "255",
       "desiredView": "Bitmask"
      },
      {
       "kind": "unsigned",
       "name": "Задержка аварии",
       "accessRights": "ReadWrite",
       "modbusInfo": {
        "address": 14,
        "sizeBytes": 2
       },
       "defaultValue": "10",
       "minValue": "0",
       "maxValue": "600",
       "suffix": "с"
      }
     ]
    }
   ]
  },
  {
   "name": "Сеть",
   "accessRights": "Read",
   "parameters": [
    {
     "kind": "ipAddress",
     "name": "IP-адрес",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 20,
      "sizeBytes": 4
     },
     "defaultValue": "192.168.0.10"
    },
    {
     "kind": "ipAddress",
     "name": "Маска подсети",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 24,
      "sizeBytes": 4
     },
     "defaultValue": "255.255.255.0"
    },
    {
     "kind": "unsigned",
     "name": "Порт Modbus TCP",
     "accessRights": "ReadWrite",
     "modbusInfo": {
      "address": 28,
      "sizeBytes": 2
     },
     "defaultValue": "502",
     "minValue": "1",
     "maxValue": "65535"
    },
    {
     "kind": "string",
     "name": "Имя устройства",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 30,
      "sizeBytes": 16
     },
     "defaultValue": "Регулятор"
    }
   ]
  },
  {
   "name": "Часы",
   "accessRights": "Read",
   "parameters": [
    {
     "kind": "dateTime",
     "name": "Дата и время",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 50,
      "sizeBytes": 8
     },
     "defaultValue": "Mon Jan 01 00:00:00 2024",
     "minValue": "Mon Jan 01 00:00:00 2024",
     "maxValue": "Fri Dec 31 23:59:59 2099"
    },
    {
     "kind": "date",
     "name": "Дата поверки",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 58,
      "sizeBytes": 4
     },
     "defaultValue": "Mon Jan 01 00:00:00 2024"
    },
    {
     "kind": "time",
     "name": "Начало ночного режима",
     "accessRights": "Write",
     "modbusInfo": {
      "address": 62,
      "sizeBytes": 4
     },
     "defaultValue": "22:00:00",
     "minValue": "00:00:00",
     "maxValue": "23:59:59"
    }
   ]
  },
  {
   "name": "Сервис",
   "accessRights": "Hidden",
   "parameters": [
    {
     "kind": "stream",
     "name": "Журнал событий",
     "accessRights": "Read",
     "modbusInfo": {
      "address": 100,
      "sizeBytes": 64
     }
    }
   ]
  },
  {
   "name": "Диагностика",
   "accessRights": "Read",
   "parameters": [
    {
     "kind": "unsigned",
     "name": "Наработка",
     "accessRights": "Read",
     "modbusInfo": {
      "address": 70,
      "sizeBytes": 4
     },
     "suffix": "ч"
    },
    {
     "kind": "float",
     "name": "Температура платы",
     "accessRights": "Read",
     "modbusInfo": {
      "address": 74,
      "sizeBytes": 4
     },
     "suffix": "°C"
    },
    {
     "kind": "string",
     "name": "Серийный код",
     "accessRights": "Unavailable",
     "modbusInfo": {
      "address": 78,
      "sizeBytes": 16
     }
    }
   ]
  }
 ]
}